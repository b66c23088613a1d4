/*
 * Supplies a case-insensitive table of file selector functions whose one entry, ".$with_frep",
 * turns the call's parameters into a file representation request. Parameters named like xp-name
 * become representation properties, and a parameter named type sets the representation type name.
 * The request result comes back as an XML fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Aras.IOM;
using Aras.Mediator;
using Aras.Server.FileRepresentations;
using Aras.Server.Lorrelin.FileSelectorParsing;

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing
{
    internal sealed class GetFileSelectorFunctionHandler(IFileRepresentation fileRepresentation)
        : IActionHandler<GetFileSelectorFunction, Dictionary<string, FunctionHandler>>
    {
        private readonly IFileRepresentation _fileRepresentation = fileRepresentation;

        public Dictionary<string, FunctionHandler> Invoke(GetFileSelectorFunction action)
        {
            // Keys compare ignoring case, so ".$WITH_FREP" finds the same handler.
            return new Dictionary<string, FunctionHandler>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    ".$with_frep",
                    FileSelectorWithFrepHandler
                }
            };
        }

        private string FileSelectorWithFrepHandler(IEnumerable<FunctionParam> paramsList)
        {
            var options = new FileRepresentationRequestOptions
            {
                IsCriteriaRepresentation = false
            };

            // The type parameter is read separately below, so skipping it here keeps it out of the
            // property list.
            foreach (var param in paramsList.Where(x => !x.Name.Equals("type", StringComparison.OrdinalIgnoreCase)))
            {
                // Only names such as xp-color or XP-size_2 pass; any other parameter is ignored.
                if (Regex.IsMatch(param.Name, "^xp\\-[a-z0-9_]+$", RegexOptions.IgnoreCase))
                {
                    var propertyName = param.Name;
                    var propertyId = param.Value;

                    options.RepresentationProperties.Add(propertyName, propertyId);
                }
            }

            // SingleOrDefault throws if more than one type parameter is given; with none, no type
            // name is set.
            var frepType = paramsList.SingleOrDefault(x => x.Name.Equals("type", StringComparison.OrdinalIgnoreCase));
            if (frepType != null)
            {
                options.RepresentationTypeProperties.Add("name", frepType.Value);
            }

            Item frep = _fileRepresentation.GetFileRepresentationRequest(options);

            // Wraps the returned item's XML in a Relationships element.
            return $"<Relationships>{frep.dom.OuterXml}</Relationships>";
        }
    }
}
