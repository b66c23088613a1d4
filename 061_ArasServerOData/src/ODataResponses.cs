using System.Collections.Specialized;

namespace Aras.Server.OData
{
    /// <summary>An answer's body, status and headers; its content type is the kind's own.</summary>
    public abstract class ODataResponse : IODataResponse
    {
        protected ODataResponse(string responseContent, int statusCode)
        {
            ResponseContent = responseContent;
            StatusCode = statusCode;
        }

        public string Charset { get; set; }

        public abstract string ContentType { get; }

        public NameValueCollection Headers { get; } = new NameValueCollection();

        public string ResponseContent { get; set; }

        public int StatusCode { get; set; }

        public NameValueCollection GetResponseHeaders() =>
            new NameValueCollection
            {
                Headers,
                { "OData-Version", "4.0" },
                { "Content-Type", ContentType },
            };
    }

    /// <summary>A JSON answer; its content type names the OData metadata level.</summary>
    public class JSONResponse : ODataResponse
    {
        /// <summary>A 200 answer with the given body.</summary>
        public JSONResponse(string responseContent)
            : this(responseContent, 200)
        {
        }

        public JSONResponse(string responseContent, int statusCode)
            : base(responseContent, statusCode)
        {
        }

        public JSONResponse(string responseContent, int statusCode, bool isIeee754Compatible)
            : this(responseContent, statusCode)
        {
            IsIeee754Compatible = isIeee754Compatible;
        }

        /// <summary>An OData error body whose code is the status code and whose message is the exception's.</summary>
        public JSONResponse(System.Exception exception, int statusCode, bool isIeee754Compatible)
            : this(JSONBuilder.FormatErrorMessage(statusCode.ToString(System.Globalization.CultureInfo.InvariantCulture), exception.Message, true), statusCode, isIeee754Compatible)
        {
        }

        /// <summary>An OData error body with the given message.</summary>
        public static JSONResponse FromErrorMessage(string errorMessage, int statusCode)
        {
            return new JSONResponse(new System.InvalidOperationException(errorMessage), statusCode, false);
        }

        /// <summary>Large numbers in the body are written as strings, as the client asked.</summary>
        public bool IsIeee754Compatible { get; set; }

        public MetadataLevel MetadataLevel { get; set; } = MetadataLevel.Minimal;

        public override string ContentType => "application/json;odata.metadata=" + MetadataLevel.ToString().ToLowerInvariant() + (IsIeee754Compatible ? ";IEEE754Compatible=true" : string.Empty);
    }

    /// <summary>A plain text answer: a $count or $value, an empty answer (204) or an empty redirect; no JSON to rewrite.</summary>
    public class TextResponse : ODataResponse
    {
        public TextResponse(string responseContent, int statusCode)
            : base(responseContent, statusCode)
        {
        }

        public override string ContentType => "text/plain";
    }

    /// <summary>A 200 XML answer, such as the $metadata document.</summary>
    public class XMLResponse : ODataResponse
    {
        public XMLResponse(string responseContent)
            : base(responseContent, 200)
        {
        }

        public override string ContentType => "application/xml";
    }
}
