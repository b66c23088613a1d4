/*
 * Form post input that requires FormInfo in addition to the base checks.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Models
{
    public class FormPostModel : BasePostModel
    {
        /// <summary>
        /// BindRequired makes model binding record an error when the request carries no value for
        /// FormInfo at all.
        /// </summary>
        [RegularExpression(@"(^$|^\s*<Item[\s\S]*</Item>\s*$)", ErrorMessage = "Property 'typeId' has invalid value")]
        [BindRequired]
        public string FormInfo { get; set; }
    }
}
