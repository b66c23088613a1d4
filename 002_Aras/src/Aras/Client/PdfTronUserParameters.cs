/*
 * Builds a login/password object from the encrypted "pdftron_user" operating parameter in the
 * shared client configuration. The value is decrypted and split on '|', then it must contain
 * exactly two non-empty parts. Those parts are copied into a single PdfTronUserInfo owned by this
 * instance, and any other shape throws.
 */
using Aras.Cryptography;
using Aras.PDFTron;
using System;

namespace Aras.Client
{
    internal class PdfTronUserParameters
    {
        /// <summary>
        /// The same object is returned and overwritten on every successful call, so all callers
        /// share one reference.
        /// </summary>
        private readonly PdfTronUserInfo _pdfTronUserInfo;

        public PdfTronUserParameters()
        {
            _pdfTronUserInfo = new PdfTronUserInfo();
        }

        internal virtual string[] GetPdfTronOperationParameter()
        {
            IClientConfig cfg = ClientConfig.GetServerConfig();
            var pdfTronUser = (string)cfg.GetOperatingParameter("pdftron_user");
            var decriptedPdfTronUserString = ConfigDecryption.Decrypt(pdfTronUser);
            // A null decrypted string yields a null array. For example, "login|secret" yields two
            // parts.
            string[] arrInfo = decriptedPdfTronUserString?.Split('|');
            return arrInfo;
        }

        public PdfTronUserInfo GetPDFTronUserInfo()
        {
            var arrInfo = GetPdfTronOperationParameter();
            if (arrInfo != null)
            {
                // For example, "a|b|c" has three parts and throws FormatException.
                if (arrInfo.Length != 2)
                {
                    throw new FormatException("Incorrect format of PDFTron user operating parameter.");
                }

                if (string.IsNullOrEmpty(arrInfo[0]))
                {
                    throw new ArgumentException("Login name of PDFTron user is missing.");
                }
                // The login is written before the password is checked, so a call that fails on the
                // password has already replaced the login.
                _pdfTronUserInfo.PdfTronUser = arrInfo[0];

                if (string.IsNullOrEmpty(arrInfo[1]))
                {
                    throw new ArgumentException("Password of PDFTron user is missing.");
                }
                _pdfTronUserInfo.PdfTronPassword = arrInfo[1];
            }
            else
            {
                throw new NotSupportedException("Operating parameter for PDFTron user is missing.");
            }

            return _pdfTronUserInfo;
        }
    }
}
