/*
 * Wraps one where-used result row read from a data set, whose keyed name can be shown with a
 * leading asterisk marker.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO
{
    public class WhereUsedItem : StructureItemBase
    {
        private bool _showAsterics = false;

        /// <summary>
        /// Write-only; the flag is read only when KeyedName is read, so setting it before or after
        /// construction gives the same result.
        /// </summary>
        public bool ShowAsterics
        {
            set { this._showAsterics = value; }
        }

        internal WhereUsedItem()
        {
            
        }
        public WhereUsedItem(IInnovatorDataSet irs)
        {
            // A null or exhausted data set leaves every property at its base default.
            if (irs == null || irs.Eof)
            {
                return;
            }

            this.Id = irs.GetValue<string>("id") ?? string.Empty;
            this.MajorRev = irs["major_rev", string.Empty]?.ToString();
            this.ConfigId = irs.GetValue<string>("config_id") ?? string.Empty;
            this.Generation = irs["generation", string.Empty]?.ToString();
            this.KeyedName = irs.GetValue<string>("keyed_name") ?? string.Empty;
        }

        public override string KeyedName 
        {
            get
            {
                string keyedName = base.KeyedName;
                if (this._showAsterics)
                {
                    // A stored "ABC" reads back as "* ABC", while the setter stores the value
                    // unprefixed.
                    keyedName = "* " +keyedName;
                }
                return keyedName;
            }
            set { base.KeyedName = value; }
        }

        public override StructureItemBase Create()
        {
            // Uses the parameterless constructor, so the copy starts with the asterisk flag off.
            return new WhereUsedItem();
        }
    }
}
