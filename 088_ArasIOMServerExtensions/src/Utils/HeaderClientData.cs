namespace Aras.Utils
{
    /// <summary>
    /// A request header: its name and value.
    /// </summary>
    internal class HeaderClientData : IClientData
    {
        internal HeaderClientData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
