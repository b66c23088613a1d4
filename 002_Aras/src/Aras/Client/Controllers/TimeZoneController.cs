/*
 * Exposes GET endpoints under "TimeZone/{action}" that convert between Windows and Olson time zone
 * names through TimeZoneMapping, and that list the Windows zones matching a label at a given local
 * time. Each request builds its own TimeZoneMapping, so nothing is shared between calls.
 */
using Aras.Client.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Client.Controllers
{
    [ApiController]
    [Route("TimeZone/{action}")]
    public class TimeZoneController : ControllerBase
    {
        [HttpGet]
        public IActionResult GetOlsonTimeZoneName(string windowsTimeZoneName)
        {
            var timeZoneMapping = new TimeZoneMapping();
            return Content(timeZoneMapping.GetOlsonTimeZone(windowsTimeZoneName));
        }

        [HttpGet]
        public IActionResult GetWindowTimeZoneName(string olsonTimeZoneName)
        {
            var timeZoneMapping = new TimeZoneMapping();
            return Content(timeZoneMapping.GetWindowsTimeZone(olsonTimeZoneName));
        }

        [HttpGet]
        public IActionResult GetTimezoneNames(string tzlabel, TimeZoneMapping.InputType inputType, string localTime, int offsetBetweenLocalTimeAndUTCTime)
        {
            // A missing label is passed on as an empty string, so the mapper always gets a
            // non-null value.
            if (tzlabel == null)
            {
                tzlabel = string.Empty;
            }

            if (ModelState.IsValid)
            {
                var mapper = new TimeZoneMapping(new TimeZoneMapping.TimeZoneInfoProvider());
                var timeZones = new List<TimeZoneObject>();
                // localTime is parsed with the invariant culture, so text that does not parse
                // there throws FormatException; the offset is in minutes, so -300 becomes a
                // TimeSpan of minus five hours.
                var localDateTime = Convert.ToDateTime(localTime, System.Globalization.CultureInfo.InvariantCulture);
                var utcOffset = new TimeSpan(0, offsetBetweenLocalTimeAndUTCTime, 0);

                // Offset is BaseUtcOffset in minutes, which is the zone's standard offset without
                // daylight saving, so a zone at UTC+1 reports 60 even while daylight time applies.
                timeZones.AddRange(
                    from timeZone in mapper.GetWindowsTimeZones(tzlabel, inputType, localDateTime, utcOffset)
                    select new TimeZoneObject()
                    {
                        Id = timeZone.Id,
                        Offset = timeZone.BaseUtcOffset.TotalMinutes,
                        Label = null
                    });

                return new JsonResult(timeZones);
            }

            return NotFound();
        }
    }
}
