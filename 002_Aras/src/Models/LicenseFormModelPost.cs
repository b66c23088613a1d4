/*
 * Query and post models for the license form. Both validate an action code and an alphanumeric
 * activation key. The post model also carries PostData, which stays encrypted through validation
 * and is decoded on demand by GetHtmlFromEncryptedPostData through the shared CryptoManager.
 */
using CryptoKey;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class LicenseFormModelGet
    {
        /// <summary>
        /// Accepts a single character from the bracket class, such as 0, 1 or 2. The second
        /// attribute also rejects null and blank values, which the regular expression check alone
        /// lets through.
        /// </summary>
        [RegularExpression(@"^[0|1|2]$", ErrorMessage = "ActionName is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActionName string is empty")]
        public string ActionName { get; set; }

        /// <summary>
        /// Accepts one or more ASCII letters or digits, with no spaces or punctuation.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9]+$", ErrorMessage = "ActivationKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActivationKey string is empty")]
        public string ActivationKey { get; set; }
    }

    public class LicenseFormModelPost
    {
        [RegularExpression(@"^[0|1|2]$", ErrorMessage = "ActionName is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActionName string is empty")]
        public string ActionName { get; set; }

        [RegularExpression(@"^[a-zA-Z0-9]+$", ErrorMessage = "ActivationKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActivationKey string is empty")]
        public string ActivationKey { get; set; }

        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "PostData is empty")]
        /// <summary>
        /// The value of PostData decrypted by public key supplied to <see cref="CryptoManager"/>.
        /// Decryption performed in Action method"
        /// </summary>
        public string PostData { get; set; }

        /// <summary>
        /// This method decrypts instance property postData by key supplied in constructor.
        /// Such logic is designed because decryption is quite long opereation
        /// to be performed during validation.
        /// Decrypted value must be checked for validity/forgery after its getter is called.
        /// 
        /// Decrypts instance property PostData 
        /// using the key <see cref="CryptoManager"/> was initialized with.
        /// </summary>
        /// <returns>HTML from member PostData decrypted.</returns>
        ///
        public string GetHtmlFromEncryptedPostData()
        {
            // Uses the default cache entry, whose id is the empty string. Decryption throws
            // ArgumentNullException for empty PostData, InvalidOperationException when the
            // CryptoKey assembly version differs, and FormatException for a block that is not
            // Base64.
            var enabledCrypto = CryptoManager.GetCryptoManager();
            var html = enabledCrypto.DecryptWithPublicKey(PostData);
            return html;
        }
    }
}
