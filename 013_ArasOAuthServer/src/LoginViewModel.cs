/*
 * Extends the posted login fields with what LoginViewModelBuilder computes for rendering: the
 * database and authentication type choices, which fields are shown or editable, and IsDirectLogin,
 * which is false whenever user input is still needed.
 */
using System.Collections.Generic;

namespace Aras.OAuth.Server
{
    public class LoginViewModel : LoginInputModel
    {
        public IEnumerable<string> Databases { get; set; }
        public IEnumerable<AuthenticationTypeInfo> AuthenticationTypeInfos { get; set; }
        public bool IsDirectLogin { get; set; }
        public bool ShowAuthenticationType { get; set; }
        public bool CanChangeDatabase { get; set; }
        public bool CanChangeAuthenticationType { get; set; }
        public bool CanChangeUsername { get; set; }
        public bool IsSilentLogin { get; set; }
        public string ErrorMessage { get; set; }
        public string CertificatePublicKey { get; set; }
    }
}
