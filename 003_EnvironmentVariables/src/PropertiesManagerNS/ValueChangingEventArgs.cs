using System.ComponentModel;

namespace PropertiesManagerNS
{
    /// <summary>
    /// Raised before a property takes a new value; setting Cancel keeps the old value.
    /// </summary>
    public class ValueChangingEventArgs : CancelEventArgs
    {
        public readonly object newValue;

        public ValueChangingEventArgs(object newValue)
        {
            this.newValue = newValue;
        }
    }
}
