using System.Xml;

namespace Aras.Server.Core
{
    /// <summary>
    /// A client sent its password hashed with another algorithm than the server's. The fault's
    /// detail names the server's algorithm (the message password_hash_algorithm) and this
    /// exception's type, so that the client (the OAuth server) can ask for the password hashed so.
    /// </summary>
    internal sealed class IncompatiblePasswordHashAlgorithmException : InnovatorServerException
    {
        public IncompatiblePasswordHashAlgorithmException(string passwordHashAlgorithm)
            : base("The password is not hashed with the server's password hash algorithm " + passwordHashAlgorithm + ".")
        {
            PasswordHashAlgorithm = passwordHashAlgorithm;
        }

        public string PasswordHashAlgorithm { get; }

        public override void ToSoapFault(XmlDocument faultDom)
        {
            base.ToSoapFault(faultDom);
            var detail = faultDom.SelectSingleNode("//*[local-name()='Fault']").AppendChild(faultDom.CreateElement("detail"));
            var message = (XmlElement)detail.AppendChild(faultDom.CreateElement("message"));
            message.SetAttribute("key", "password_hash_algorithm");
            message.SetAttribute("value", PasswordHashAlgorithm);
            ((XmlElement)detail.AppendChild(faultDom.CreateElement("exception"))).SetAttribute("type", GetType().FullName);
        }
    }
}
