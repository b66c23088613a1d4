/*
 * Builds a compact JSON object of theme colors from one PresentationConfiguration item, fetched by
 * a fixed id. The item's color, brand_color and secondary_color properties map to the keys
 * primary, brand and secondary. Properties that are missing or empty are left out of the JSON.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetThemeColorsHandler : IActionHandler<GetThemeColors, string>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IGetItem _getItem;

        public GetThemeColorsHandler(IActionProcessor actionProcessor, IGetItem getItem)
        {
            _actionProcessor = actionProcessor;
            _getItem = getItem;
        }

        public string Invoke(GetThemeColors action)
        {
            var documentItem = _actionProcessor.Process(
                new CreateAndLoadXmlDocument(
                    "<Item type='PresentationConfiguration' action='get' id='5A87757EBFB7430C847CF4DF5ACA6F4E' select='color, brand_color, secondary_color'></Item>"
                    ));
            var queryResult = _getItem.GetItem(documentItem);

            JObject result = new JObject();

            // Takes the first Item under Result in the SOAP response.
            var resultNode = queryResult.SelectSingleNode("/*/*/Result/Item");

            // Maps each output JSON key to the item property that supplies its value.
            Dictionary<string, string> keyMap = new Dictionary<string, string>
            {
                { "primary", "color" },
                { "brand", "brand_color" },
                { "secondary", "secondary_color" }
            };

            foreach (KeyValuePair<string, string> colorKeyMap in keyMap)
            {
                // The path starts with //, so it is evaluated from the document root rather than
                // from resultNode, and it matches the first such property anywhere in the
                // response.
                var colorNode = resultNode.SelectSingleNode("//Item/" + colorKeyMap.Value);

                // Only non-empty values are added. If only color is set, the result is
                // {"primary":"value"}; if none are set, it is {}.
                if (!string.IsNullOrEmpty(colorNode?.InnerText))
                {
                    result.Add(colorKeyMap.Key, colorNode.InnerText);
                }
            }

            return result.ToString(Formatting.None);
        }
    }
}
