/*
 * A single POST endpoint flattens the form into a string dictionary and hands it, with its action
 * field, to the schema helper. Any non-null result is returned as JSON text.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Aras.Client
{
    [ApiController]
    [Route("Modules/aras.innovator.TDF/HttpHandlers/XmlSchemaHelper.ashx")]
    public class XmlSchemaController : ControllerBase
    {
        /// <summary>
        /// Internal, so code in the assembly can replace the concrete helper set in the
        /// constructor.
        /// </summary>
        internal IXmlSchemaHelper xmlSchemaHelper;

        public XmlSchemaController()
        {
            xmlSchemaHelper = new XmlSchemaHelper();
        }

        /// <summary>
        /// The form value limit of 104857600 bytes is 100 MiB per field.
        /// </summary>
        [HttpPost]
        [RequestFormLimits(ValueLengthLimit = 104857600)]
        public ActionResult Index()
        {
            // Multi-valued fields are joined with commas by StringValues.ToString, and a form
            // without an action field throws KeyNotFoundException.
            var form = HttpContext.Request.Form.ToDictionary(x => x.Key, x => x.Value.ToString());
            var result = xmlSchemaHelper.ProcessAction(form["action"], form);
            // using asp.net core convention to return json serialized as text
            if (result != null)
                return Content(JsonConvert.SerializeObject(result), "application/json");
            // A null result, as for unhandled action names, gives an empty 200 response.
            return Ok();
        }
    }
}
