/*
 * Page model that lists the system time zone IDs and the specific cultures, each sorted, and
 * builds the setup header from the request URL on GET.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Client.pages
{
    public class NashModel : PageModel
    {
        public InitialSetupHeaderModel InitialSetupHeaderModel { get; private set; }

        /// <summary>
        /// Evaluated lazily, so the zones are queried and sorted again on every enumeration.
        /// </summary>
        public IEnumerable<string> TimeZonesNames => TimeZoneInfo.GetSystemTimeZones().Select(zone => zone.Id).OrderBy(x => x);

        public IEnumerable<CultureInfo> Locales => CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(culture => culture.Name);

        public void OnGet()
        {
            var uri = Request.GetDisplayUrl();
            InitialSetupHeaderModel = new InitialSetupHeaderModel(uri);
        }
    }
}
