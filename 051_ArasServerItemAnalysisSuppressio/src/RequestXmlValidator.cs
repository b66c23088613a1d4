using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.ItemAnalysis.Analyzers;
using Aras.Server.ItemAnalysis.Suppressions;

namespace Aras.Server.ItemAnalysis.Suppressions.Core
{
    /// <summary>
    /// Refuses a request one of whose items breaks the item analysis rules: a sub-select or a
    /// function call in its where attribute, or, for the validator of one action, another action.
    /// Violations the embedded suppressions allow pass.
    /// </summary>
    internal sealed class RequestXmlValidator : IRequestXmlValidator, IAnalyzersProvider
    {
        private static readonly Lazy<ItemSqlViolationSuppressor> Suppressor =
            new Lazy<ItemSqlViolationSuppressor>(() => ItemSqlViolationSuppressor.CreateSuppressor(new EmbeddedResourceContentManagerProvider()));

        private readonly IReadOnlyCollection<string> _allowedActions;

        /// <summary>With allowedActions null, any action passes.</summary>
        public RequestXmlValidator(IReadOnlyCollection<string> allowedActions = null)
        {
            _allowedActions = allowedActions;
        }

        public IReadOnlyCollection<IItemAnalyzer> GetAnalyzers()
        {
            var analyzers = new List<IItemAnalyzer> { new DeprecateSubSelectInWhereClauseAnalyzer(), new CallFunctionInWhereAnalyzer() };
            if (_allowedActions != null)
            {
                analyzers.Add(new ItemActionAnalyzer(_allowedActions));
            }

            return analyzers;
        }

        public void Validate(XmlDocument requestXml)
        {
            var engine = new ItemAnalysisEngine(this, Suppressor.Value);
            foreach (XmlElement item in requestXml.SelectNodes("//Item"))
            {
                var result = engine.AnalyzeItem(new ItemModel(item, ItemDatabaseModel.Empty));
                if (result.HasVulnerability)
                {
                    throw new InnovatorServerException(string.Join(" ", result.Violations.Select(violation => violation.Message)));
                }
            }
        }
    }

    /// <summary>The request validators: for whole requests, and for requests of one action.</summary>
    internal sealed class XmlValidatorFactory : IXmlValidatorFactory
    {
        public IRequestXmlValidator CreateRequestXmlValidator() => new RequestXmlValidator();

        public IRequestXmlValidator CreateActionRequestXmlValidator(string itemTypeName, string action) => new RequestXmlValidator(new[] { action });
    }
}
