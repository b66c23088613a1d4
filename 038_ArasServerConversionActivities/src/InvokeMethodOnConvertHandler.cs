/*
 * Runs the task's OnConvert server method in the background. The method name is read from the
 * single OnConvert event handler, and a connection impersonating the logged-on user is created
 * with the current token. A started task then logs in, waits for the stored ConversionTask to be
 * unlocked, and applies an AML request whose action is that method, using a copy of the task item.
 * Invoke returns without waiting for this background work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

using Microsoft.Extensions.Logging;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class InvokeMethodOnConvertHandler : IActionHandler<InvokeMethodOnConvert>
    {
        private readonly IDatabase _database;
        private readonly IInnovatorContext _context;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly IUtcHttpServerConnectionFactory _httpServerConnectionFactory;
        private readonly ILogger _logger;

        public InvokeMethodOnConvertHandler(
            IDatabase database, 
            IInnovatorContext context,
            ILogonUserInfo logonUserInfo, 
            IServerEnvironment serverEnvironment, 
            ILogger<InvokeMethodOnConvertMethod> logger,
            IUtcHttpServerConnectionFactory httpServerConnectionFactory)
        {
            _database = database;
            _context = context;
            _logonUserInfo = logonUserInfo;
            _serverEnvironment = serverEnvironment;
            _logger = logger;
            _httpServerConnectionFactory = httpServerConnectionFactory;
        }

        public void Invoke(InvokeMethodOnConvert action)
        {
            // Single throws if the task has no OnConvert handler or more than one, before anything
            // is started.
            ConversionTaskEventHandler converterEventHandler = action.Ctask.ConversionTaskEventHandlers
                .Single(handler => handler.EventType == ConversionTaskEventType.OnConvert);
                
            string converterMethod = converterEventHandler.UserData;

            // The current request's token, or null when there is no token validation info, is
            // handed over as the connection's initial token.
            HttpServerConnection connection = _httpServerConnectionFactory.Create(_serverEnvironment.LoopbackUrl.ToString(),
                _database.Id, _logonUserInfo.ArasUser, _context.TokenValidationInfo?.Token);

            Innovator innovator = new Innovator(connection);

            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        connection.Login();
                        // A method may complete the task within its own request (065's notifications), where the
                        // completion waits for the task's unlock while holding what the request wrote: the method runs
                        // once the Process that invoked it has saved and unlocked the task, waiting as that completion does.
                        new ConversionTask { Item = innovator.getItemById("ConversionTask", action.Ctask.ID) }.WaitForUnlock(5, 1000);

                        // The method item gets a fresh document that holds only an AML element
                        // with a deep copy of the task node, so the task's own request DOM is left
                        // unchanged.
                        Item methodItem = innovator.newItem();
                        XmlElement amlNode = methodItem.dom.CreateElement("AML");
                        XmlElement itemNode = (XmlElement) methodItem.dom.ImportNode(
                            action.Ctask.Item.node, deep: true);

                        amlNode.AppendChild(itemNode);
                        // RemoveAll clears whatever newItem placed in the document before the AML
                        // root is added, because an XmlDocument can have only one document
                        // element.
                        methodItem.dom.RemoveAll();
                        methodItem.dom.AppendChild(amlNode);

                        methodItem.node = itemNode;
                        // setAction replaces the item's action with the method name, so applying
                        // the AML runs that method against the task item.
                        methodItem.setAction(converterMethod);

                        innovator.applyAML(methodItem.dom.OuterXml);
                    }
                    finally
                    {
                        connection.Logout();
                    }

                }, true, _logger);
        }
    }
}
