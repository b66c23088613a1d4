/*
 * Declares the configuration-file schema for the Conversion Server with System.Configuration.
 * ConversionElement holds two force-mode limits and a collection of "cycle" entries, each a
 * ProcessingCycle. Defaults and lower bounds sit in attributes, so the configuration system fills
 * in and checks values when the file is read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace Aras.Server.Configuration
{
    /// <summary>
    /// Provides the options to configure the Conversion Server.
    /// </summary>
    public class ConversionElement : ConfigurationElement
    {
        /// <summary>
        /// Default 100; the validator rejects any value below 1 when the value is loaded or set.
        /// </summary>
        [ConfigurationProperty("ForceModeMaxConcurrentTasksCount", DefaultValue = "100")]
        [IntegerValidator(ExcludeRange=false, MinValue = 1)]
        public int ForceModeMaxConcurrentTasksCount
        {
            get => Convert.ToInt32(this["ForceModeMaxConcurrentTasksCount"], CultureInfo.CurrentCulture);
            set => this["ForceModeMaxConcurrentTasksCount"] = value;
        }

        /// <summary>
        /// Default 10000, with the same lower bound of 1.
        /// </summary>
        [ConfigurationProperty("ForceModeMaxConcurrentCyclesCount", DefaultValue = "10000")]
        [IntegerValidator(ExcludeRange = false, MinValue = 1)]
        public int ForceModeMaxConcurrentCyclesCount
        {
            get => Convert.ToInt32(this["ForceModeMaxConcurrentCyclesCount"], CultureInfo.CurrentCulture);
            set => this["ForceModeMaxConcurrentCyclesCount"] = value;
        }

        [ConfigurationProperty("ProcessingCycles")]
        public ProcessingCycleCollection ProcessingCycles => (ProcessingCycleCollection)this["ProcessingCycles"];
    }

    [ConfigurationCollection(typeof(ProcessingCycleCollection), AddItemName = "cycle",
      CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ProcessingCycleCollection : ConfigurationElementCollection, IEnumerable<ProcessingCycle>
    {
        public ProcessingCycleCollection()
        {
            _list = new List<ProcessingCycle>();
        }

        /// <summary>
        /// The configuration system calls this for each cycle entry it parses. Every new element is
        /// added to _list before it is returned, so enumeration follows creation order.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            var pc = new ProcessingCycle();
            _list.Add(pc);
            return pc;
        }

        /// <summary>
        /// The key joins the rule name and DB with an underscore. For example, rule "Pdf" with DB
        /// "Main" gives "Pdf_Main", and the empty default rule gives "_Main". Two cycles with the
        /// same rule and DB therefore share a key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            var pc = (ProcessingCycle)element;
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", pc.ConversionRuleName, pc.DB);
        }

        /// <summary>
        /// Hides the base non-generic enumerator so callers, including LINQ, get typed
        /// ProcessingCycle items from _list rather than from the base keyed store.
        /// </summary>
        public new IEnumerator<ProcessingCycle> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        private readonly List<ProcessingCycle> _list;
    }

    public class ProcessingCycle : ConfigurationElement
    {
        /// <summary>
        /// Required: a cycle entry without a DB attribute fails validation when the configuration
        /// is read.
        /// </summary>
        [ConfigurationProperty("DB", IsRequired = true)]
        public string DB
        {
            get => Convert.ToString(this["DB"], CultureInfo.CurrentCulture);
            set => this["DB"] = value;
        }

        [ConfigurationProperty("User", DefaultValue = "vadmin")]
        public string User
        {
            get => Convert.ToString(this["User"], CultureInfo.CurrentCulture);

            set => this["User"] = value;
        }

        /// <summary>
        /// The default and the minimum are both 3000, so any lower value is rejected.
        /// </summary>
        [ConfigurationProperty("Interval", DefaultValue = "3000")]
        [IntegerValidator(ExcludeRange = false, MinValue = 3000)]
        public int Interval
        {
            get => Convert.ToInt32(this["Interval"], CultureInfo.CurrentCulture);
            set => this["Interval"] = value;
        }

        [ConfigurationProperty("MaxBatch", DefaultValue = "1")]
        [IntegerValidator(ExcludeRange = false, MinValue = 1)]
        public int MaxBatch
        {
            get => Convert.ToInt32(this["MaxBatch"], CultureInfo.CurrentCulture);
            set => this["MaxBatch"] = value;
        }
        [ConfigurationProperty("ConversionRuleName", DefaultValue = "")]
        public string ConversionRuleName
        {
            get => Convert.ToString(this["ConversionRuleName"], CultureInfo.CurrentCulture);
            set => this["ConversionRuleName"] = value;
        }
    }
  
}
