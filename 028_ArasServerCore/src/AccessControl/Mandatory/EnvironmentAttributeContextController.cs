/*
 * Evaluates every environment attribute in the permissions cache once and keeps the results for
 * serialization. EvaluateEnvironmentAttributes always re-runs the evaluator and replaces what is
 * held. SerializeEvaluatedEnvironmentAttributes evaluates lazily only when nothing has been
 * evaluated yet, then writes each result as an Attr element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// The environment attributes of one request: evaluated when the request starts (or when first
    /// asked for) and kept for the rest of it, serialized as the @env_attrs XML the secured
    /// functions parse: &lt;EnvAttrs&gt;&lt;Attr name="..."&gt;value&lt;/Attr&gt;&lt;/EnvAttrs&gt;.
    /// </summary>
    internal sealed class EnvironmentAttributeContextController : IEnvironmentAttributeModuleInternal
    {
        private readonly IEnvironmentAttributeEvaluator _evaluator;
        private readonly ICachePermissions _cachePermissions;
        /// <summary>
        /// Null until the first evaluation; each later evaluation replaces the whole collection.
        /// </summary>
        private IReadOnlyCollection<EvaluatedEnvironmentAttribute> _evaluatedAttributes;

        public EnvironmentAttributeContextController(IEnvironmentAttributeEvaluator evaluator, ICachePermissions cachePermissions)
        {
            _evaluator = evaluator;
            _cachePermissions = cachePermissions;
        }

        public void EvaluateEnvironmentAttributes()
        {
            _evaluatedAttributes = _evaluator.Execute(_cachePermissions.GetEnvironmentAttributes());
        }

        public string SerializeEvaluatedEnvironmentAttributes()
        {
            // Lazy path: a serialization before any explicit evaluation triggers one, and later
            // calls reuse its results.
            if (_evaluatedAttributes == null)
            {
                EvaluateEnvironmentAttributes();
            }

            // DisableFormatting gives single-line XML with no indentation; XElement escapes names
            // and values.
            return new XElement("EnvAttrs",
                    _evaluatedAttributes.Select(a => new XElement("Attr", new XAttribute("name", a.Attribute.Name), ToXmlValue(a.Value))))
                .ToString(SaveOptions.DisableFormatting);
        }

        private static string ToXmlValue(object value)
        {
            switch (value)
            {
                // Booleans are written as "1" or "0".
                case bool flag: return flag ? "1" : "0";
                // DateTime values are written to the second with no fraction or time zone, in
                // invariant culture.
                case DateTime date: return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                // Other values use invariant culture, so 1.5 is written "1.5" on every server; a
                // null value becomes an empty string.
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
