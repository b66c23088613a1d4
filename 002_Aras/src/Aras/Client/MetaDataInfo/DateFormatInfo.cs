/*
 * Holds date and time formatting data for one locale. The base constructor first merges the JSON
 * files into the data-member fields. The constructor body then overwrites the day names, the month
 * names, four patterns and the wide AM/PM designators with the .NET culture's values. The .NET
 * patterns are rewritten with a small token table before they are stored. Every other field keeps
 * whatever the JSON files supplied, or null if no file set it. Because the fields are declared on
 * this class, the base Mixin copies all of them, including the internal one. The static mapping
 * table is not copied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace Aras.Client.MetaDataInfo
{
	[DataContract]
	public class DateFormatInfo : AFormatInfo
	{

		#region "TO GET FROM JSON"

		/// <summary>
		/// The JSON key comes from the Name argument, not from the C# field name. Fields whose
		/// names are spelled differently from their keys still bind to the keys shown. The
		/// appendItem values are filled only from JSON.
		/// </summary>
		[DataMember(Name="dateTimeFormats-appendItem-Minute")]
		private string _dateTimeFormats_AppendItem_Minute;
		[DataMember(Name="dateTimeFormats-appendItem-Month")]
		private string _dateTimeFormats_AppendItem_Month;
		[DataMember(Name="dateTimeFormats-appendItem-Quarter")]
		private string _dateTimeFormat_sAppendItem_Quarter;
		/// <summary>
		/// Replaced in the constructor by AbbreviatedDayNames, so any JSON value for this key is
		/// discarded.
		/// </summary>
		[DataMember(Name="days-format-narrow")]
		private string[] _days_format_narrow;
		/// <summary>
		/// Era names, narrow eras and abbreviated eras come only from the JSON files; the
		/// constructor does not touch them.
		/// </summary>
		[DataMember(Name="eraNames")]
		private string[] _eraNames;
		[DataMember(Name="dateTimeFormats-appendItem-Hour")]
		private string _dateTimeFormatsAppendItemHour;
		[DataMember(Name="dateTimeFormats-appendItem-Year")]
		private string _dateTimeFormatsAppendItemYear;
		[DataMember(Name="dateTimeFormats-appendItem-Day")]
		private string _dateTimeFormats_appendItem_Day;
		/// <summary>
		/// The combined dateTimeFormat patterns (full, long, medium, short) are never derived from
		/// .NET culture data.
		/// </summary>
		[DataMember(Name="dateTimeFormat-full")]
		private string _dateTimeFormat_full;
		[DataMember(Name="dateTimeFormats-appendItem-Week")]
		private string _dateTimeFormats_appendItem_Week;
		[DataMember(Name="dateTimeFormats-appendItem-Era")]
		private string _dateTimeFormats_appendItem_Era;
		[DataMember(Name="dateFormatItem-yM")]
		private string _dateFormatItem_yM;
		[DataMember(Name="dateTimeFormats-appendItem-Second")]
		private string _dateTimeFormats_appendItem_Second;
		[DataMember(Name="dateTimeFormats-appendItem-Day-Of-Week")]
		private string _dateTimeFormats_appendItem_Day_Of_Week;
		/// <summary>
		/// Set from ShortestDayNames in the constructor. The narrow stand-alone days get the same
		/// array.
		/// </summary>
		[DataMember(Name="days-standAlone-short")]
		private string[] _days_standAlone_short;
		[DataMember(Name="months-format-narrow")]
		private string[] _months_format_narrow;
		[DataMember(Name="quarters-standAlone-narrow")]
		private string[] _quarters_standAlone_narrow;
		/// <summary>
		/// The field-* entries are JSON-only labels. The field-*-relative keys keep the literal
		/// suffixes "+0", "+1", "+2", "+-1" and "+-2".
		/// </summary>
		[DataMember(Name="field-weekday")]
		private string _field_weekday;
		[DataMember(Name="dateFormatItem-yQQQ")]
		private string _dateFormatItem_yQQQ;
		[DataMember(Name="dateFormatItem-yMEd")]
		private string _dateFormatItem_yMEd;
		[DataMember(Name="dateFormatItem-GyMMMEd")]
		private string _dateFormatItem_GyMMMEd;
		[DataMember(Name="dateFormatItem-MMMEd")]
		private string _dateFormatItem_MMMEd;
		[DataMember(Name="eraNarrow")]
		private string[] _eraNarrow;
		[DataMember(Name="dateFormatItem-yMM")]
		private string _dateFormatItem_yMM;
		[DataMember(Name="days-format-short")]
		private string[] _days_format_short;
		/// <summary>
		/// Overwritten with the converted LongDatePattern. The full and medium date formats stay as
		/// JSON supplied them.
		/// </summary>
		[DataMember(Name="dateFormat-long")]
		private string _dateFormat_long;
		/// <summary>
		/// Overwritten with MonthGenitiveNames. The format variants use genitive names and the
		/// stand-alone variants use the nominative MonthNames. Both .NET arrays have 13 entries.
		/// </summary>
		[DataMember(Name="months-format-wide")]
		private string[] _months_format_wide;
		[DataMember(Name="dateTimeFormat-medium")]
		private string _dateTimeFormat_medium;
		/// <summary>
		/// Replaced by PMDesignator. The other dayPeriods keys (abbr, narrow, noon, morning and so
		/// on) come only from JSON.
		/// </summary>
		[DataMember(Name="dayPeriods-format-wide-pm")]
		private string _dayPeriods_format_wide_pm;
		[DataMember(Name="dateFormat-full")]
		private string _dateFormat_full;
		[DataMember(Name="dateFormatItem-Md")]
		private string dateFormatItem_Md;
		[DataMember(Name="dayPeriods-format-abbr-am")]
		private string _dayPeriods_format_abbr_am;
		[DataMember(Name="dateFormatItem-yMd")]
		private string _dateFormatItem_yMd;
		[DataMember(Name="field-era")]
		private string _field_era;
		[DataMember(Name="months-standAlone-wide")]
		private string[] _months_standAlone_wide;
		/// <summary>
		/// Overwritten with the converted ShortTimePattern. timeFormat-long is set the same way,
		/// while the full and medium time formats stay JSON-only.
		/// </summary>
		[DataMember(Name="timeFormat-short")]
		private string _timeFormat_short;
		[DataMember(Name="quarters-format-wide")]
		private string[] _quarters_format_wide;
		[DataMember(Name="timeFormat-long")]
		private string _timeFormat_long;
		[DataMember(Name="dateFormatItem-yMMM")]
		private string _dateFormatItem_yMMM;
		[DataMember(Name="dateFormatItem-yQQQQ")]
		private string _dateFormatItem_yQQQQ;
#pragma warning disable CA1051 // Do not declare visible instance fields
		[DataMember(Name="field-year")]
		internal string _field_year;
#pragma warning restore CA1051 // Do not declare visible instance fields
		[DataMember(Name="dateFormatItem-MMdd")]
		private string _dateFormatItem_MMdd;
		[DataMember(Name="field-hour")]
		private string _field_hour;
		[DataMember(Name="months-format-abbr")]
		private string[] _months_format_abbr;
		[DataMember(Name="timeFormat-full")]
		private string _timeFormat_full;
		[DataMember(Name="dateFormatItem-E")]
		private string _dateFormatItem_E;
		[DataMember(Name="field-day-relative+0")]
		private string _field_day_relative_plus_0;
		[DataMember(Name="field-day-relative+1")]
		private string _field_day_relative_plus_1;
		[DataMember(Name="dateFormatItem-GyMMMd")]
		private string _dateFormatItem_GyMMMd;
		[DataMember(Name="field-day-relative+2")]
		private string _field_day_relative_plus_2;
		[DataMember(Name="dateFormatItem-H")]
		private string _dateFormatItem_H;
		[DataMember(Name="months-standAlone-abbr")]
		private string[] _months_standAlone_abbr;
		[DataMember(Name="quarters-format-abbr")]
		private string[] _quarters_format_abbr;
		[DataMember(Name="quarters-standAlone-wide")]
		private string[] _quarters_standAlone_wide;
		/// <summary>
		/// All the dateFormatItem skeleton patterns are filled solely from the JSON files.
		/// </summary>
		[DataMember(Name="dateFormatItem-Gy")]
		private string _dateFormatItemGy;
		[DataMember(Name="dateFormatItem-M")]
		private string _dateFormatItem_M;
		[DataMember(Name="days-standAlone-wide")]
		private string[] _days_standAlone_wide;
		[DataMember(Name="dateFormatItem-yLLLL")]
		private string _dateFormatItem_yLLLL;
		[DataMember(Name="timeFormat-medium")]
		private string _timeFormat_medium;
		[DataMember(Name="dateFormatItem-Hm")]
		private string _dateFormatItem_Hm;
		[DataMember(Name="quarters-standAlone-abbr")]
		private string[] _quarters_standAlone_abbr;
		[DataMember(Name="eraAbbr")]
		private string[] _eraAbbr;
		[DataMember(Name="field-minute")]
		private string _field_minute;
		[DataMember(Name="field-dayperiod")]
		private string _field_dayperiod;
		[DataMember(Name="days-standAlone-abbr")]
		private string[] _days_standAlone_abbr;
		[DataMember(Name="dateFormatItem-d")]
		private string _dateFormatItem_d;
		[DataMember(Name="dateFormatItem-ms")]
		private string _dateFormatItem_ms;
		[DataMember(Name="quarters-format-narrow")]
		private string[] _quarters_format_narrow;
		[DataMember(Name="field-day-relative+-1")]
		private string _field_day_relative_plus_minus_1;
		[DataMember(Name="dateFormatItem-h")]
		private string _dateFormatItem_h;
		[DataMember(Name="dateTimeFormat-long")]
		private string _dateTimeFormat_long;
		[DataMember(Name="dayPeriods-format-narrow-am")]
		private string _dayPeriods_format_narrow_am;
		[DataMember(Name="field-day-relative+-2")]
		private string _field_day_relative_plus_minul_2;
		[DataMember(Name="dateFormatItem-MMMd")]
		private string _dateFormatItem_MMMd;
		[DataMember(Name="dateFormatItem-MEd")]
		private string _dateFormatItem_MEd;
		[DataMember(Name="dateFormatItem-yMMMM")]
		private string _dateFormatItem_yMMMM;
		[DataMember(Name="field-day")]
		private string _field_day;
		[DataMember(Name="days-format-wide")]
		private string[] _days_format_wide;
		[DataMember(Name="field-zone")]
		private string _field_zone;
		[DataMember(Name="dateFormatItem-y")]
		private string _dateFormatItem_y;
		[DataMember(Name="months-standAlone-narrow")]
		private string[] _months_standAlone_narrow;
		[DataMember(Name="field-year-relative+-1")]
		private string _field_year_relative_plus_minus_1;
		[DataMember(Name="field-month-relative+-1")]
		private string _field_month_relative_plus_minus_1;
		[DataMember(Name="dateFormatItem-hm")]
		private string _dateFormatItem_hm;
		[DataMember(Name="dayPeriods-format-abbr-pm")]
		private string _dayPeriods_format_abbr_pm;
		[DataMember(Name="days-format-abbr")]
		private string[] _days_format_abbr;
		[DataMember(Name="dateFormatItem-yMMMd")]
		private string _dateFormatItem_yMMMd;
		[DataMember(Name="days-standAlone-narrow")]
		private string[] _days_standAlone_narrow;
		[DataMember(Name="dateFormatItem-MMM")]
		private string _dateFormatItem_MMM;
		[DataMember(Name="field-month")]
		private string _field_month;
		[DataMember(Name="dayPeriods-format-wide-am")]
		private string _dayPeriods_format_wide_am;
		[DataMember(Name="dateFormat-short")]
		private string _dateFormat_short;
		[DataMember(Name="field-second")]
		private string _field_second;
		[DataMember(Name="dateFormatItem-yMMMEd")]
		private string _dateFormatItem_yMMMEd;
		[DataMember(Name="field-month-relative+0")]
		private string _field_month_relative_plus_0;
		[DataMember(Name="field-month-relative+1")]
		private string _field_month_relative_plus_1;
		[DataMember(Name="dateFormatItem-Ed")]
		private string _dateFormatItem_Ed;
		[DataMember(Name="dateTimeFormats-appendItem-Timezone")]
		private string _dateTimeFormats_appendItem_Timezone;
		[DataMember(Name="field-week")]
		private string _field_week;
		[DataMember(Name="dateFormat-medium")]
		private string _dateFormat_medium;
		[DataMember(Name="field-year-relative+0")]
		private string _field_year_relative_plus_0;
		[DataMember(Name="field-week-relative+-1")]
		private string _field_week_relative_plus_minus_1;
		[DataMember(Name="field-year-relative+1")]
		private string _field_year_relative_plus_1;
		[DataMember(Name="dayPeriods-format-narrow-pm")]
		private string _dayPeriods_format_narrow_pm;
		[DataMember(Name="dateTimeFormat-short")]
		private string _dateTimeFormat_short;
		[DataMember(Name="dateFormatItem-Hms")]
		private string _dateFormatItem_Hms;
		[DataMember(Name="dateFormatItem-hms")]
		private string _dateFormatItem_hms;
		[DataMember(Name="dateFormatItem-GyMMM")]
		private string _dateFormatItem_GyMMM;
		[DataMember(Name="field-week-relative+0")]
		private string _field_week_relative_plus_0;
		[DataMember(Name="field-week-relative+1")]
		private string _field_week_relative_plus_1;
		[DataMember(Name="dateFormatItem-MMMMd")]
		private string _dateFormatItem_MMMMd;
		[DataMember(Name="dateFormatItem-MMMMEd")]
		private string _dateFormatItem_MMMMEd;
		[DataMember(Name="dateFormatItem-mmss")]
		private string _dateFormatItem_mmss;
		[DataMember(Name="dayPeriods-format-wide-noon")]
		private string _dayPeriods_format_wide_noon;
		[DataMember(Name="dayPeriods-format-abbr-noon")]
		private string _dayPeriods_format_abbr_noon;
		[DataMember(Name="dayPeriods-format-narrow-noon")]
		private string _dayPeriods_format_narrow_noon;
		[DataMember(Name="dayPeriods-format-wide-earlyMorning")]
		private string _dayPeriods_format_wide_earlyMorning;
		[DataMember(Name="dayPeriods-format-wide-morning")]
		private string _dayPeriods_format_wide_morning;
		[DataMember(Name="dayPeriods-format-wide-evening")]
		private string _dayPeriods_format_wide_evening;
		[DataMember(Name="dateFormatItem-yMMdd")]
		private string _dateFormatItem_yMMdd;
		[DataMember(Name="dayPeriods-format-wide-night")]
		private string _dayPeriods_format_wide_night;
		[DataMember(Name="dateFormatItem-MMMMdd")]
		private string _dateFormatItem_MMMMdd;
		[DataMember(Name="dateFormatItem-MMd")]
		private string _dateFormatItem_MMd;
		[DataMember(Name="dayPeriods-format-wide-afternoon")]
		private string _dayPeriods_format_wide_afternoon;
		[DataMember(Name="dateFormatItem-HHmmss")]
		private string _dateFormatItem_HHmmss;
		[DataMember(Name="dateFormatItem-HHmm")]
		private string _dateFormatItem_HHmm;
		[DataMember(Name="dateFormatItem-Ehm")]
		private string _dateFormatItem_Ehm;
		[DataMember(Name="dateFormatItem-EHm")]
		private string _dateFormatItem_EHm;
		[DataMember(Name="dateFormatItem-EHms")]
		private string _dateFormatItem_EHms;
		[DataMember(Name="dateFormatItem-Ehms")]
		private string _dateFormatItem_Ehms;
		[DataMember(Name="dateFormatItem-MMMdd")]
		private string _dateFormatItem_MMMdd;
		[DataMember(Name="dayPeriods-standAlone-wide-pm")]
		private string _dayPeriods_standAlone_wide_pm;
		[DataMember(Name="dateFormatItem-yMMMMccccd")]
		private string _dateFormatItem_yMMMMccccd;
		[DataMember(Name="dayPeriods-standAlone-wide-am")]
		private string _dayPeriods_standAlone_wide_am;
		[DataMember(Name="dayPeriods-format-narrow-morning")]
		private string _dayPeriods_format_narrow_morning;
		[DataMember(Name="dayPeriods-format-narrow-night")]
		private string _dayPeriods_format_narrow_night;
		[DataMember(Name="dateFormatItem-MEEEEd")]
		private string _dateFormatItem_MEEEEd;
		[DataMember(Name="dateFormatItem-yMEEEEd")]
		private string _dateFormatItem_yMEEEEd;
		[DataMember(Name="dateFormatItem-yMMMEEEEd")]
		private string _dateFormatItem_yMMMEEEEd;
		[DataMember(Name="dateFormatItem-EEEEd")]
		private string _dateFormatItem_EEEEd;
		[DataMember(Name="dateFormatItem-GyMMMEEEEd")]
		private string _dateFormatItem_GyMMMEEEEd;
		[DataMember(Name="dateFormatItem-MMMEEEEd")]
		private string _dateFormatItem_MMMEEEEd;
		[DataMember(Name="dayPeriods-format-wide-lateMorning")]
		private string _dayPeriods_format_wide_lateMorning;
		[DataMember(Name="dayPeriods-standAlone-abbr-pm")]
		private string _dayPeriods_standAlone_abbr_pm;
		[DataMember(Name="dayPeriods-standAlone-abbr-am")]
		private string _dayPeriods_standAlone_abbr_am;
		[DataMember(Name="dateFormatItem-yMMMMEd")]
		private string _dateFormatItem_yMMMMEd;
		[DataMember(Name="dateFormatItem-yMMMMd")]
		private string _dateFormatItem_yMMMMd;
		[DataMember(Name="dayPeriods-format-narrow-midDay")]
		private string _dayPeriods_format_narrow_midDay;
		[DataMember(Name="dayPeriods-format-wide-midDay")]
		private string _dayPeriods_format_wide_midDay;
		[DataMember(Name="dayPeriods-format-narrow-weeHours")]
		private string _dayPeriods_format_narrow_weeHours;
		[DataMember(Name="dayPeriods-format-narrow-earlyMorning")]
		private string _dayPeriods_format_narrow_earlyMorning;
		[DataMember(Name="dayPeriods-format-wide-weeHours")]
		private string _dayPeriods_format_wide_weeHours;
		[DataMember(Name="dayPeriods-format-narrow-afternoon")]
		private string _dayPeriods_format_narrow_afternoon;
#endregion

		/// <summary>
		/// Maps .NET format tokens to their CLDR equivalents. For example, "tt" becomes "a" and
		/// "dddd" becomes "EEEE". SortedList orders the keys, and a key that is a prefix of another
		/// sorts before it, for example "ddd" before "dddd".
		/// </summary>
		private static readonly SortedList<string, string> FormatCharMappingStorage = new SortedList<string, string>
		{
			{"ddd", "EEE"},
			{"dddd", "EEEE"},
			{"t", "a"},
			{"tt", "a"},
			{"g", "G"},
			{"K", "vz"},
			{"f", "S"},
			{"z", "Z"}
		};

		/// <summary>
		/// The base constructor has already merged the root and locale JSON files before this body
		/// runs. The assignments below therefore win over any JSON value for the same fields.
		/// </summary>
		public DateFormatInfo(string webRootPath, string locale) : base(webRootPath, locale)
		{
			// GetCultureInfo needs a known culture name. FormatHelper passes only locales that
			// CreateSpecificCulture accepted, falling back to en-us otherwise.
			var dtfi = CultureInfo.GetCultureInfo(locale).DateTimeFormat;
			this._days_standAlone_short = dtfi.ShortestDayNames;
			this._days_standAlone_narrow = dtfi.ShortestDayNames;
			this._days_standAlone_wide = dtfi.DayNames;
			this._days_format_wide = dtfi.DayNames;
			// AbbreviatedDayNames and ShortestDayNames each have seven entries starting with
			// Sunday.
			this._days_format_short = dtfi.ShortestDayNames;
			this._days_format_abbr = dtfi.AbbreviatedDayNames;
			this._days_format_narrow = dtfi.AbbreviatedDayNames;

			this._months_format_wide = dtfi.MonthGenitiveNames;
			this._months_format_abbr = dtfi.AbbreviatedMonthGenitiveNames;
			this._months_format_narrow = dtfi.AbbreviatedMonthGenitiveNames;
			this._months_standAlone_wide = dtfi.MonthNames;
			this._months_standAlone_abbr = dtfi.AbbreviatedMonthNames;
			this._months_standAlone_narrow = dtfi.AbbreviatedMonthNames;

			// Only the short and long date and time patterns are converted. The converted values
			// go into four fields.
			this._timeFormat_short = convertToCLDR(dtfi.ShortTimePattern);
			this._timeFormat_long = convertToCLDR(dtfi.LongTimePattern);
			this._dateFormat_short = convertToCLDR(dtfi.ShortDatePattern);
			this._dateFormat_long = convertToCLDR(dtfi.LongDatePattern);
			// Only the wide designators are set. The abbr and narrow AM/PM keys keep their JSON
			// values.
			this._dayPeriods_format_wide_am = dtfi.AMDesignator;
			this._dayPeriods_format_wide_pm = dtfi.PMDesignator;
		}

		/// <summary>
		/// The base class joins these values with the web root. For a locale "de", the file is
		/// javascript/dojo/cldr/nls/de/gregorian.js under the root.
		/// </summary>
		protected override string SourceDirectoryPath => @"javascript/dojo/cldr/nls";

		protected override string SourceFileName => @"gregorian.js";

		/// <summary>
		/// Rewrites a .NET pattern with the token table one key at a time. For example, "dddd, MMMM
		/// d, yyyy" becomes "EEEE, MMMM d, yyyy", and "h:mm tt" becomes "h:mm a". Tokens not in the
		/// table, such as "dd" or "MMMM", pass through unchanged.
		/// </summary>
		private static string convertToCLDR(string format)
		{
			// Walking the table in reverse handles "dddd" before "ddd" and "tt" before "t".
			// Otherwise "dddd" would become "EEEd" and "tt" would become "aa". Because "z" is
			// handled before "K", the "z" in the "vz" that "K" produces stays lowercase.
			foreach (var pair in FormatCharMappingStorage.Reverse())
			{
				format = format.Replace(pair.Key, pair.Value, StringComparison.InvariantCulture);
			}

			return format;
		}
	}
}
