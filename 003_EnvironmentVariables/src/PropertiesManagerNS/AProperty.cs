using System;
using System.Collections.Generic;

namespace PropertiesManagerNS
{
    /// <summary>
    /// One named setting of a profile, with its description.
    /// </summary>
    public abstract class AProperty
    {
        public readonly string Name;
        public readonly string Description;

        /// <summary>
        /// Raised before a change; a handler that sets Cancel keeps the old value.
        /// </summary>
        public event EventHandler<ValueChangingEventArgs> ValueChanging;

        protected AProperty(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Returns false when a ValueChanging handler cancelled the change.
        /// </summary>
        protected bool OnValueChanging(object newValue)
        {
            var args = new ValueChangingEventArgs(newValue);
            if (ValueChanging != null)
                ValueChanging(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// The value as it is written to the profile file.
        /// </summary>
        internal abstract string toStorageString();

        /// <summary>
        /// Takes the value read from the profile file, without raising ValueChanging.
        /// </summary>
        internal abstract void fromStorageString(string s);
    }

    /// <summary>
    /// A property holding a value of type T.
    /// </summary>
    public abstract class AProperty<T> : AProperty
    {
        protected T value;

        protected AProperty(T defaultValue, string name, string description) : base(name, description)
        {
            value = defaultValue;
        }

        public T get()
        {
            return value;
        }

        /// <summary>
        /// Sets the value unless a ValueChanging handler cancels it.
        /// </summary>
        public void set(T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(value, newValue) && OnValueChanging(newValue))
                value = newValue;
        }
    }
}
