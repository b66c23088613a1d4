using System;

[assembly: Aras.OAuth.Model.ProtocolVersion("1.0")]

namespace Aras.OAuth.Model
{
    /// <summary>
    /// The version of the OAuth protocol this model describes; the OAuth server publishes it as
    /// "protocol_version" in its discovery document.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class ProtocolVersionAttribute : Attribute
    {
        internal ProtocolVersionAttribute(string protocolVersion)
        {
            ProtocolVersion = protocolVersion;
        }

        internal string ProtocolVersion { get; }
    }
}
