/*
 * Adds the field and property XML inputs to the base post checks, using the same
 * empty-or-outer-Item-element rule.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class FieldPostModel : BasePostModel
    {
        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'FieldInfo' has invalid value")]
        public string FieldInfo { get; set; }

        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'PropInfo' has invalid value")]
        public string PropInfo { get; set; }
    }
}
