/*
 * Fields posted by the login form. Model validation rejects a post lacking Database or
 * AuthenticationType, while Username, EncryptedPassword and ReturnUrl may be absent.
 */
using System.ComponentModel.DataAnnotations;

namespace Aras.OAuth.Server
{
    public class LoginInputModel
    {
        [Required]
        public string Database { get; set; }
        [Required]
        public string AuthenticationType { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
        public string ReturnUrl { get; set; }
        public bool ShouldSavePreferences { get; set; }
    }
}
