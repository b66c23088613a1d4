/*
 * Carries one queued force-conversion request: the selected processing cycle and the caller's task
 * id.
 */
using Aras.ConversionFramework.Settings;

namespace Aras.Server.Agent.Service
{
    internal class ConversionForceModeTaskInfo
    {
        internal IProcessingCycleSettings ConversionCycleSettings { get; set; }

        internal string TaskId { get; set; }
    }
}
