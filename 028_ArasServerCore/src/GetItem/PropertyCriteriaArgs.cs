using System.Xml;

namespace Aras.Server.Core
{
    /// <summary>
    /// One condition on a property: the request element it came from (null when built in code),
    /// the condition (eq, ne, gt, ge, lt, le, like, in, is null, is not null), the value and the
    /// language of a multilingual value.
    /// </summary>
    public class PropertyCriteriaArgs
    {
        public PropertyCriteriaArgs(XmlElement propertyNode, string condition, string value, string langCode, bool ignorePermissions)
        {
            PropertyNode = propertyNode;
            Condition = condition;
            Value = value;
            LangCode = langCode;
            IgnorePermissions = ignorePermissions;
        }

        public XmlElement PropertyNode { get; }

        public string Condition { get; }

        public string Value { get; }

        public string LangCode { get; }

        /// <summary>Whether tables the condition joins are read without access checks.</summary>
        public bool IgnorePermissions { get; }
    }
}
