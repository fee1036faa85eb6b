namespace PropertiesManagerNS
{
    /// <summary>
    /// A folder setting, edited with a text box and a folder browser.
    /// </summary>
    public class DirectoryProperty : AProperty<string>
    {
        public DirectoryProperty(string defaultValue, string name, string description) : base(defaultValue, name, description)
        {
        }

        internal override string toStorageString()
        {
            return value;
        }

        internal override void fromStorageString(string s)
        {
            value = s;
        }
    }
}
