/*
 * Replaces $name tokens in an XML element's text with values from a parameter dictionary, writes
 * the result back into the element and returns it. Names match case-insensitively, $$ becomes a
 * literal $, and an unknown name throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// A class to resolve parameterized values from parameters list.
    /// </summary>
    internal class ParameterResolver
    {
        private readonly IDictionary<string, string> _parameters;

        public ParameterResolver(IDictionary<string, string> parameters)
        {
            // Keys are upper-cased here and again in GetParameterValue, so lookups ignore case;
            // two keys that differ only in case make ToDictionary throw.
            _parameters = parameters.ToDictionary(kv => kv.Key.ToUpperInvariant(), kv => kv.Value);
        }

        /// <summary>
        /// Replace parameterized value to actual value from parameters list.
        /// </summary>
        public string Resolve(XElement valueNode)
        {
            if (valueNode.Value == null)
            {
                return null;
            }

            string value = valueNode.Value;
            // $$ is tried first, so with parameters {id: 42} the text "$ID = $$x" becomes "42 =
            // $x". A $ not followed by a word character is left unchanged.
            const string pattern = @"(\$\$)|(\$\w+)";
            value = Regex.Replace(value, pattern, match => match.Value == "$$" ? "$" : GetParameterValue(match.Value));
            valueNode.Value = value;

            return value;
        }

        private string GetParameterValue(string name)
        {
            var parameterName = name.Substring(1).ToUpperInvariant();
            if (!_parameters.ContainsKey(parameterName))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "${0} parameter is not found. If you need to use '$' as a condition constant then it should be escaped with extra '$' symbol.", parameterName));
            }

            return _parameters[parameterName];
        }
    }
}
