/*
 * Declares WCF message and data contracts for five SOAP operations. Each request and response is
 * an unwrapped MessageContract with one body member. That member's Name sets the element written
 * directly in the SOAP body: the operation name for a request, or the name plus "Response" for a
 * reply. Each body is a DataContract whose members are written in their Order, and
 * EmitDefaultValue = false leaves a null member out instead of writing it as nil. The two
 * collection contracts set the array and item element names for lists sent or received in these
 * bodies.
 */
#pragma warning disable
// Message types of the AuthenticationBroker.asmx SOAP service (document/literal, http://tempuri.org/),
// as used by AuthenticationBrokerSoapClient.
namespace Aras.IOME
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Serializes as an ArrayOfFileDownloadParameters element with one FileDownloadParameters
    /// element per entry. It carries the batch request of GetFilesDownloadTokens.
    /// </summary>
    [CollectionDataContract(Name = "ArrayOfFileDownloadParameters", Namespace = "http://tempuri.org/", ItemName = "FileDownloadParameters")]
    internal class ArrayOfFileDownloadParameters : List<FileDownloadParameters> { }

    /// <summary>
    /// Serializes as an ArrayOfString element with one string element per entry. It carries the
    /// tokens returned by GetFilesDownloadTokens.
    /// </summary>
    [CollectionDataContract(Name = "ArrayOfString", Namespace = "http://tempuri.org/", ItemName = "string")]
    internal class ArrayOfString : List<string> { }

    /// <summary>
    /// The single parameter is written as a param element. When it is null the operation element is
    /// sent empty.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class GetFileDownloadTokenRequestBody { [DataMember(EmitDefaultValue = false, Order = 0)] public FileDownloadParameters param; }

    /// <summary>
    /// Because the contract is unwrapped, the GetFileDownloadToken element itself is the whole SOAP
    /// body.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    internal class GetFileDownloadTokenRequest { [MessageBodyMember(Name = "GetFileDownloadToken", Namespace = "http://tempuri.org/", Order = 0)] public GetFileDownloadTokenRequestBody Body; }

    [DataContract(Namespace = "http://tempuri.org/")]
    internal class GetFileDownloadTokenResponseBody { [DataMember(EmitDefaultValue = false, Order = 0)] public string GetFileDownloadTokenResult; }

    [MessageContract(IsWrapped = false)]
    internal class GetFileDownloadTokenResponse { [MessageBodyMember(Name = "GetFileDownloadTokenResponse", Namespace = "http://tempuri.org/", Order = 0)] public GetFileDownloadTokenResponseBody Body; }

    /// <summary>
    /// The token is written before param because of their Order values. Either one is left out when
    /// it is null.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class ValidateFileDownloadTokenRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)] public string token;
        [DataMember(EmitDefaultValue = false, Order = 1)] public FileDownloadParameters param;
    }

    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenRequest { [MessageBodyMember(Name = "ValidateFileDownloadToken", Namespace = "http://tempuri.org/", Order = 0)] public ValidateFileDownloadTokenRequestBody Body; }

    /// <summary>
    /// Has no body member, so this operation's reply carries no data for the client to read.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenResponse { }

    /// <summary>
    /// Same members and order as the validate request, sent under the
    /// ValidateFileDownloadTokenAndPromote element.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class ValidateFileDownloadTokenAndPromoteRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)] public string token;
        [DataMember(EmitDefaultValue = false, Order = 1)] public FileDownloadParameters param;
    }

    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenAndPromoteRequest { [MessageBodyMember(Name = "ValidateFileDownloadTokenAndPromote", Namespace = "http://tempuri.org/", Order = 0)] public ValidateFileDownloadTokenAndPromoteRequestBody Body; }

    [DataContract(Namespace = "http://tempuri.org/")]
    internal class ValidateFileDownloadTokenAndPromoteResponseBody { [DataMember(EmitDefaultValue = false, Order = 0)] public string ValidateFileDownloadTokenAndPromoteResult; }

    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenAndPromoteResponse { [MessageBodyMember(Name = "ValidateFileDownloadTokenAndPromoteResponse", Namespace = "http://tempuri.org/", Order = 0)] public ValidateFileDownloadTokenAndPromoteResponseBody Body; }

    /// <summary>
    /// Same members and order again, under the ValidateFileDownloadTokenAndPromoteAccessToken
    /// element. Its reply returns one string result.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class ValidateFileDownloadTokenAndPromoteAccessTokenRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)] public string token;
        [DataMember(EmitDefaultValue = false, Order = 1)] public FileDownloadParameters param;
    }

    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenAndPromoteAccessTokenRequest { [MessageBodyMember(Name = "ValidateFileDownloadTokenAndPromoteAccessToken", Namespace = "http://tempuri.org/", Order = 0)] public ValidateFileDownloadTokenAndPromoteAccessTokenRequestBody Body; }

    [DataContract(Namespace = "http://tempuri.org/")]
    internal class ValidateFileDownloadTokenAndPromoteAccessTokenResponseBody { [DataMember(EmitDefaultValue = false, Order = 0)] public string ValidateFileDownloadTokenAndPromoteAccessTokenResult; }

    [MessageContract(IsWrapped = false)]
    internal class ValidateFileDownloadTokenAndPromoteAccessTokenResponse { [MessageBodyMember(Name = "ValidateFileDownloadTokenAndPromoteAccessTokenResponse", Namespace = "http://tempuri.org/", Order = 0)] public ValidateFileDownloadTokenAndPromoteAccessTokenResponseBody Body; }

    /// <summary>
    /// Sends every parameter set of the batch in one ArrayOfFileDownloadParameters element.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class GetFilesDownloadTokensRequestBody { [DataMember(EmitDefaultValue = false, Order = 0)] public ArrayOfFileDownloadParameters parameters; }

    [MessageContract(IsWrapped = false)]
    internal class GetFilesDownloadTokensRequest { [MessageBodyMember(Name = "GetFilesDownloadTokens", Namespace = "http://tempuri.org/", Order = 0)] public GetFilesDownloadTokensRequestBody Body; }

    /// <summary>
    /// The reply's tokens arrive as an ArrayOfString, or as null when the element is missing.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    internal class GetFilesDownloadTokensResponseBody { [DataMember(EmitDefaultValue = false, Order = 0)] public ArrayOfString GetFilesDownloadTokensResult; }

    [MessageContract(IsWrapped = false)]
    internal class GetFilesDownloadTokensResponse { [MessageBodyMember(Name = "GetFilesDownloadTokensResponse", Namespace = "http://tempuri.org/", Order = 0)] public GetFilesDownloadTokensResponseBody Body; }
}
#pragma warning restore
