/*
 * Settings for forced-mode concurrency limits and the list of processing cycles, each described by
 * IProcessingCycleSettings.
 */
namespace Aras.ConversionFramework.Settings
{
    using System.Collections.Generic;

    public interface IConversionSettings
    {
        int ForceModeMaxConcurrentTasksCount { get; set; }
        int ForceModeMaxConcurrentCyclesCount { get; set; }
        IEnumerable<IProcessingCycleSettings> ProcessingCycles { get; set; }
    }
}
