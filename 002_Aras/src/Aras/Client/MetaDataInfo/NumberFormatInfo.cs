/*
 * Serializable set of number-format strings for one locale, keyed by the property names used in
 * Dojo CLDR number.js files. The web root and locale go to the base class, and the overridden
 * directory and file name identify number.js under javascript/dojo/cldr/nls. The constructor fills
 * the seven symbol fields from .NET culture data, and the pattern fields are not assigned here.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace Aras.Client.MetaDataInfo
{
    /// <summary>
    /// NLS format information described in JavaScript file "javascript/dojo/cldr/nls".
    /// Like file "javascript/dojo/cldr/nls/en-us/number.js".
    /// </summary>
    [DataContract]
    public class NumberFormatInfo : AFormatInfo
    {
        #region Private Fields

        /// <summary>
        /// DataMember names reproduce the number.js keys, including the hyphenated ones, so the
        /// serialized JSON matches that shape while the C# fields use underscores.
        /// </summary>
        [DataMember(Name = "scientificFormat")]
        private string _scientificFormat;

        [DataMember(Name = "currencySpacing-afterCurrency-currencyMatch")]
        private string _currencySpacing_afterCurrency_currencyMatch;

        [DataMember(Name = "infinity")]
        private string _infinity;

        [DataMember(Name = "list")]
        private string _list;

        [DataMember(Name = "percentSign")]
        private string _percentSign;

        [DataMember(Name = "minusSign")]
        private string _minusSign;

        [DataMember(Name = "currencySpacing-beforeCurrency-surroundingMatch")]
        private string _currencySpacing_beforeCurrency_surroundingMatch;

        [DataMember(Name = "decimalFormat-short")]
        private string _decimalFormat_short;

        [DataMember(Name = "currencySpacing-afterCurrency-insertBetween")]
        private string _currencySpacing_afterCurrency_insertBetween;

        [DataMember(Name = "nan")]
        private string _nan;

        [DataMember(Name = "plusSign")]
        private string _plusSign;

        [DataMember(Name = "currencySpacing-afterCurrency-surroundingMatch")]
        private string _currencySpacing_afterCurrency_surroundingMatch;

        [DataMember(Name = "currencySpacing-beforeCurrency-currencyMatch")]
        private string _currencySpacing_beforeCurrency_currencyMatch;

        [DataMember(Name = "currencyFormat")]
        private string _currencyFormat;

        [DataMember(Name = "perMille")]
        private string _perMille;

        [DataMember(Name = "group")]
        private string _group;

        [DataMember(Name = "percentFormat")]
        private string _percentFormat;

        [DataMember(Name = "decimalFormat-long")]
        private string _decimalFormat_long;

        [DataMember(Name = "decimalFormat")]
        private string _decimalFormat;

        [DataMember(Name = "decimal")]
        private string _decimal;

        [DataMember(Name = "currencySpacing-beforeCurrency-insertBetween")]
        private string _currencySpacing_beforeCurrency_insertBetween;

        [DataMember(Name = "exponential")]
        private string _exponential;

        [DataMember(Name = "currencyDecimal")]
        private string _currencyDecimal;
        #endregion

        /// <summary>
        /// Overrides.
        /// </summary>
        protected override string SourceDirectoryPath
        {
            get { return "javascript/dojo/cldr/nls"; }
        }

        /// <summary>
        /// Overrides.
        /// </summary>
        protected override string SourceFileName
        {
            get { return "number.js"; }
        }

        /// <summary>
        /// .ctor.
        /// </summary>
        /// <param name="webRootPath">Web root directory.</param>
        /// <param name="locale">Locale.</param>
        public NumberFormatInfo(string webRootPath, string locale)
            : base(webRootPath, locale)
        {
            // GetCultureInfo throws CultureNotFoundException for an unknown name and returns a
            // cached read-only culture. For en-US it yields plus +, minus -, group comma, NaN,
            // decimal point, percent % and per-mille ‰.
            System.Globalization.NumberFormatInfo nfi = CultureInfo.GetCultureInfo(locale).NumberFormat;

            // Only these seven symbols come from .NET. Fields such as decimalFormat,
            // currencyFormat and exponential are left unassigned by this constructor.
            _plusSign = nfi.PositiveSign;
            _minusSign = nfi.NegativeSign;
            _group = nfi.NumberGroupSeparator;
            _nan = nfi.NaNSymbol;
            _decimal = nfi.NumberDecimalSeparator;
            _percentSign = nfi.PercentSymbol;
            _perMille = nfi.PerMilleSymbol;
        }
    }
}
