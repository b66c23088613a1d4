using System.Net.Http;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The object model's connection inside the server: each action runs in the current request,
    /// as its logged-on user, through the server's SOAP action dispatcher, and a fault is loaded into
    /// outDom as the server answers it. A file URL with a download token asks the server's own
    /// broker (at its loopback URL) with the request's access token.
    /// </summary>
    internal sealed class InProcessServerConnection : ServerConnectionBase
    {
        private readonly IApplySoapAction _applySoapAction;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IDatabase _database;
        private readonly IInnovatorContext _context;

        public InProcessServerConnection(IApplySoapAction applySoapAction, ILogonUserInfo logonUserInfo, IDatabase database, IInnovatorContext context, IServerEnvironment serverEnvironment)
            : base(serverEnvironment.LoopbackUrl.ToString())
        {
            _applySoapAction = applySoapAction;
            _logonUserInfo = logonUserInfo;
            _database = database;
            _context = context;
        }

        public override void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
        {
            try
            {
                _applySoapAction.Apply(actionName, inDom, outDom, false);
            }
            catch (InnovatorServerException exception)
            {
                exception.ToSoapFault(outDom);
            }
        }

        public override string getUserID() => _logonUserInfo.ArasUserId;

        public override string GetDatabaseName() => _database.Id;

        protected override void AddCredentials(HttpRequestMessage request, bool renew)
        {
            request.Headers.TryAddWithoutValidation("Authorization", (string)_context.Request.Headers.Authorization);
        }

        protected override bool IsUnauthenticated(HttpResponseMessage response) => false;

        protected override bool CanRenewCredentials => false;
    }
}
