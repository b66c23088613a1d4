/*
 * Base set of string inputs posted for form and field rendering. Each input is checked only for
 * its outer shape by DataAnnotations regular expressions, before any parsing.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class BasePostModel
    {
        /// <summary>
        /// RegularExpressionAttribute passes null or empty values and otherwise requires the match
        /// to cover the whole string. Because [\s\S]* spans line breaks, any content between an
        /// outer js_info start tag and end tag passes without being checked as XML.
        /// </summary>
        [RegularExpression(@"^\s*<js_info>[\s\S]*</js_info>\s*$", ErrorMessage = "Property 'JSInfo' has invalid value")]
        public string JSInfo { get; set; }

        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'ItemTypeInfo' has invalid value")]
        public string ItemTypeInfo { get; set; }

        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'AllLanguages' has invalid value")]
        public string AllLanguages { get; set; }

        /// <summary>
        /// Only the outer braces are checked, so "{ x }" passes even though it is not JSON; the
        /// content is not parsed here.
        /// </summary>
        [RegularExpression(@"(^$|^\s*{[\s\S]*}\s*$)", ErrorMessage = "Property 'ForeignInfo' has invalid value")]
        public string ForeignInfo { get; set; }

        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'ListInfo' has invalid value")]
        public string ListInfo { get; set; }

        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'FilterListInfo' has invalid value")]
        public string FilterListInfo { get; set; }

        [RegularExpression(@"(^$|^\s*{[\s\S]*}\s*$)", ErrorMessage = "Property 'ResourceInfo' has invalid value")]
        public string ResourceInfo { get; set; }
    }
}
