using System;

namespace Aras.ConversionFramework.TaskProcessing
{
    /// <summary>
    /// Queues conversion work to run later, in the order it was added.
    /// </summary>
    internal interface IConversionPlanner
    {
        void AddToQueue(Action conversion);
    }
}
