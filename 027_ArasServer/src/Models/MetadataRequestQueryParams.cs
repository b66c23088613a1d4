/*
 * Binds the item_id, item_type_id, location_name and item_classification query-string parameters
 * of a metadata request; a parameter that is absent leaves its property null.
 */
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Models
{
    class MetadataRequestQueryParams
    {
        [FromQuery(Name = "item_id")]
        public string ItemId { get; set; }

        [FromQuery(Name = "item_type_id")]
        public string ItemTypeId { get; set; }

        [FromQuery(Name = "location_name")]
        public string LocationName { get; set; }

        [FromQuery(Name = "item_classification")]
        public string ItemClassification { get; set; }

    }
}
