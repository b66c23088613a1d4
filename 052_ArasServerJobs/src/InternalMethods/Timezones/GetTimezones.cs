/*
 * Answers an internal method call with the list of time zones. GetTimeZones reads each zone's name
 * and offset in seconds from the tz.TIME_ZONE table, leaving out a fixed set of names. Main then
 * finds the Result element of the SOAP response in outDom. For each zone it appends an element
 * built by AddTimeZoneToXml under Result.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods.Timezones
{
    internal class GetTimezones : IInternalMethod
    {
        /// <summary>
        /// Database handle given to the constructor; GetTimeZones is its only reader.
        /// </summary>
        private readonly IDatabase _database;
        public GetTimezones(IDatabase database)
        {
            _database = database;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            IEnumerable<TimeZone> timeZoneList = GetTimeZones();
            // Envelope and Body are matched by local name, in either the SOAP envelope namespace
            // or no namespace, while Result must be a child of Body with no namespace.
            var resultElement = outDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
            // Elements are appended in the order the query returned its rows, and the query sets
            // no ORDER BY.
            foreach (var timezone in timeZoneList)
            {
                XmlNode timezoneElement = AddTimeZoneToXml(outDom, timezone.StandardName, timezone.DisplayName);
                resultElement.AppendChild(timezoneElement);
            }
        }

        private IEnumerable<TimeZone> GetTimeZones()
        {
            // The casts throw InvalidCastException if NAME is DBNull or OFFSET_SECONDS is not a
            // boxed int, and ToList collects every row before Main starts appending.
            return _database.InnDatabase.ExecuteSelectCommand(@"
						SELECT NAME, OFFSET_SECONDS
						FROM tz.TIME_ZONE
						WHERE NAME NOT IN ('Armenian Standard Time', 'Mexico Standard Time', 'Mexico Standard Time 2', 'Kamchatka Standard Time', 'Mid-Atlantic Standard Time', 'South Sudan Standard Time', 'Yukon Standard Time')")
                .Enumerate()
                .Select(
                    (row) => new TimeZone(
                        (string)row["NAME"],
                        (int)row["OFFSET_SECONDS"]))
                .ToList();
        }

        /// <summary>
        /// Builds a timezone element holding standard_name and display_name children, with
        /// InnerText escaping any markup characters. The element belongs to outDom but stays
        /// detached until the caller appends it.
        /// </summary>
        private static XmlNode AddTimeZoneToXml(XmlDocument outDom, string timezoneStandardName, string timezoneDisplayName)
        {
            XmlElement timezoneElement = outDom.CreateElement("timezone");
            XmlNode stanardNameNode = outDom.CreateElement("standard_name");
            stanardNameNode.InnerText = timezoneStandardName;
            timezoneElement.AppendChild(stanardNameNode);
            XmlNode displayNameNode = outDom.CreateElement("display_name");
            displayNameNode.InnerText = timezoneDisplayName;
            timezoneElement.AppendChild(displayNameNode);
            return timezoneElement;
        }
    }
}
