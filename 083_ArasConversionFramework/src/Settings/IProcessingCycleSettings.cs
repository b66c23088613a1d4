/*
 * Settings for one processing cycle: database, user, interval, maximum batch and conversion rule
 * name.
 */
namespace Aras.ConversionFramework.Settings
{
    public interface IProcessingCycleSettings
    {
        string DB { get; set; }
        string User { get; set; }
        int Interval { get; set; }
        int MaxBatch { get; set; }
        string ConversionRuleName { get; set; }
    }
}
