/*
 * Carries a Windows Installer status code as an exception whose text comes from a fixed table of
 * sentences. The wrappers cast each native uint result to ReturnUintError and pass it to the
 * matching constructor, which chooses the text. Message and ToString both return that stored text
 * rather than the base exception's.
 */
using System;
using System.Runtime.Serialization;
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Local

namespace Aras.Installation.ChangeGUID
{
    [Serializable]
    public class MsiException : Exception
    {
        /// <summary>
        /// Set by the constructors below and returned by Message in place of the base class text.
        /// </summary>
        private readonly string _mMessage;
        public override string Message => _mMessage;
        public MsiException(string msg, Exception exception) : base(msg, exception) { _mMessage = msg; }
        /// <summary>
        /// Restores only the base exception state and leaves _mMessage unset.
        /// </summary>
        protected MsiException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
        public MsiException(string msg) : base(msg) { _mMessage = msg; }
        public MsiException() { _mMessage = string.Empty; }
        /// <summary>
        /// Maps a status code to a fixed sentence. The base constructor receives no message, so the
        /// override of Message is what exposes this text. A value with no case here, such as a cast
        /// 2, matches nothing, leaving _mMessage null, so Message and ToString return null.
        /// </summary>
        public MsiException(ReturnUintError er)
        {
            switch (er)
            {
                // Success has text too, although in the shown callers a throw only follows a
                // result that differs from ErrorSuccess.
                case ReturnUintError.ErrorSuccess:
                    _mMessage = "The function succeeded.";
                    break;
                case ReturnUintError.ErrorOpenFailed:
                    _mMessage = "The database could not be opened as requested.";
                    break;
                case ReturnUintError.ErrorInvalidParameter:
                    _mMessage = "One of the parameters was invalid.";
                    break;
                case ReturnUintError.ErrorInvalidHandle:
                    _mMessage = "An invalid or inactive handle was supplied.";
                    break;
                case ReturnUintError.ErrorInvalidData:
                    _mMessage = "A validation was requested and the data did not pass.";
                    break;
                case ReturnUintError.ErrorAccessDenied:
                    _mMessage = "Access was not permitted.";
                    break;
                // MsiRecord.GetString expects this code from its first, zero-sized call and
                // retries, so it reaches this constructor only if the retry reports it again.
                case ReturnUintError.ErrorMoreData:
                    _mMessage = "The buffer passed in was too small to hold the entire value.";
                    break;
                case ReturnUintError.ErrorCreateFailed:
                    _mMessage = "The database could not be created.";
                    break;
                case ReturnUintError.ErrorFunctionFailed:
                    _mMessage = "The function failed.";
                    break;
                case ReturnUintError.ErrorInvalidHandleState:
                    _mMessage = "The handle is in an invalid state.";
                    break;
                case ReturnUintError.ErrorBadQuerySyntax:
                    _mMessage = "An invalid SQL query string was passed to the function.";
                    break;
                case ReturnUintError.ErrorInstallPackageInvalid:
                    _mMessage = "The installation package is invalid.";
                    break;
                case ReturnUintError.ErrorDatatypeMismatch:
                    _mMessage = "The data types were mismatched.";
                    break;
                case ReturnUintError.ErrorUnknownProperty:
                    _mMessage = "The summary information property is unknown.";
                    break;
                case ReturnUintError.ErrorUnsupportedType:
                    _mMessage = "The type is unsupported.";
                    break;
                case ReturnUintError.ErrorUnknownComponent:
                    _mMessage = "Component ID not registered.";
                    break;
                case ReturnUintError.ErrorInstallServiceFailure:
                    _mMessage = "The Windows Installer Service could not be accessed. This can occur if you are running Windows in safe mode, or if the Windows Installer is not correctly installed. Contact your support personnel for assistance.";
                    break;
                case ReturnUintError.ErrorBadConfiguration:
                    _mMessage = "The configuration data for this product is corrupt.  Contact your support personnel.";
                    break;
                case ReturnUintError.ErrorInstallFailure:
                    _mMessage = "Fatal error during installation.";
                    break;
                case ReturnUintError.ErrorInstallSourceAbsent:
                    _mMessage = "The installation source for this product is not available.  Verify that the source exists and that you can access it.";
                    break;
                case ReturnUintError.ErrorUnknownProduct:
                    _mMessage = "This action is only valid for products that are currently installed.";
                    break;
            }
        }

        /// <summary>
        /// Returns the message alone, so the output carries no type name or stack trace.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// Values are the status codes msi.dll returns. The wrappers cast the uint result straight
        /// to this enum, so each number must equal the native code exactly. The values are not
        /// contiguous, and a code with no member still casts without error.
        /// </summary>
        public enum ReturnUintError
        {
            /// <summary>
            /// Zero is the only value the wrappers treat as success.
            /// </summary>
            ErrorSuccess = 0,
            ErrorAccessDenied = 5,
            ErrorInvalidHandle = 6,
            ErrorInvalidData = 13,
            ErrorInvalidParameter = 87,
            ErrorOpenFailed = 110,
            ErrorMoreData = 234,
            ErrorInstallServiceFailure = 1601,
            ErrorInstallFailure = 1603,
            ErrorUnknownProduct = 1605,
            ErrorUnknownComponent = 1607,
            ErrorUnknownProperty = 1608,
            ErrorInvalidHandleState = 1609,
            ErrorBadConfiguration = 1610,
            ErrorInstallSourceAbsent = 1612,
            ErrorBadQuerySyntax = 1615,
            ErrorInstallPackageInvalid = 1620,
            ErrorFunctionFailed = 1627,
            ErrorDatatypeMismatch = 1629,
            ErrorUnsupportedType = 1630,
            ErrorCreateFailed = 1631
        }
    }
}
