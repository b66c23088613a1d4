namespace Aras.IOM.OAuth
{
    /// <summary>
    /// How a bearer token travels: Standard sends Authorization and gets 401, Custom sends
    /// X-Aras-Authorization and gets 498 (see ProtocolInfo). The other names are the names callers
    /// give the same two protocols. The first name of each value keeps ToString at "Standard" and "Custom", the names
    /// the server's own enum parses.
    /// </summary>
    public enum ProtocolType
    {
        Standard = 0,
        OAuth = 0,
        HTTP = 0,
        WebService = 0,
        Custom = 1,
        Rest = 1,
    }
}
