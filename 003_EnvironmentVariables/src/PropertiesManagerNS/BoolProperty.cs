namespace PropertiesManagerNS
{
    /// <summary>
    /// A yes/no setting, edited with a check box.
    /// </summary>
    public class BoolProperty : AProperty<bool>
    {
        public BoolProperty(bool defaultValue, string name, string description) : base(defaultValue, name, description)
        {
        }

        internal override string toStorageString()
        {
            return value.ToString();
        }

        internal override void fromStorageString(string s)
        {
            value = bool.Parse(s);
        }
    }
}
