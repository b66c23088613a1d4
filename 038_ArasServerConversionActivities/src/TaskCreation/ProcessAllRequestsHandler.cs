/*
 * Runs the conversion manager's request processing either for the item's own id or, when a
 * comma-separated id list is given, once for each listed id.
 */
using Aras.ConversionFramework.Management;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Conversion.Abstractions.Internal.Activities.TaskCreation;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities.TaskCreation
{
    internal sealed class ProcessAllRequestsHandler : IActionHandler<ProcessAllRequests>
    {
        private readonly IServerConnection _serverConnection;
        public ProcessAllRequestsHandler(IServerConnection serverConnection)
        {
            _serverConnection = serverConnection;
        }
        public void Invoke(ProcessAllRequests action)
        {
            string idListValue = action.IdListValue;
            var item = action.Item;
            var inDom = action.InDom;
            var conversionManager = new InnovatorConversionManager(_serverConnection);
            if (string.IsNullOrEmpty(idListValue))
            {
                conversionManager.ProcessRequest(item.GetAttribute("id"), inDom);
            }
            else
            {
                // For an idlist of "A,B", the idlist attribute is removed and the item's id is set
                // to A and then to B before each ProcessRequest call. Ids are not trimmed, so "A,
                // B" yields " B".
                var requestIds = idListValue.Split(',');
                item.RemoveAttribute("idlist");
                foreach (var requestId in requestIds)
                {
                    item.SetAttribute("id", requestId);
                    conversionManager.ProcessRequest(requestId, inDom);
                }
            }
        }
    }
}
