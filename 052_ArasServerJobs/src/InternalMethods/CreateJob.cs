/*
 * Creates a job record and queues it for execution. Main pulls user_id, template and the first
 * parameters element from the request. CreateJobMain checks the user and parameters, then, under
 * the JobManager identity, inserts a cjs_Job item. It next resolves the user's login name and
 * publishes a queue message naming the new job. The item is written before publishing, so a failed
 * insert throws and nothing is sent.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.LoginNameHelper;
using Aras.Server.Jobs.ScheduledJobQueue;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Aras.Veracode;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class CreateJob : IInternalMethod
    {
        private readonly IServerConnection _serverConnection;
        /// <summary>
        /// Built once from the connection and reused for every insert.
        /// </summary>
        private readonly Innovator _innovator;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly ISecurityPermissions _securityPermissions;
        private readonly IErrorLookup _errorLookup;
        private readonly IMessageBus<QueueMessage<JobMessage>, JobMessage> _messageBus;
        private readonly IActionProcessor _actionProcessor;

        public CreateJob(IServerConnection serverConnection, ISecurityPermissions securityPermissions, IServerEnvironment serverEnvironment,
            IErrorLookup errorLookup, IMessageBus<QueueMessage<JobMessage>, JobMessage> messageBus, IActionProcessor actionProcessor)
        {
            _innovator = new Innovator(serverConnection);
            _serverConnection = serverConnection;
            _securityPermissions = securityPermissions;
            _serverEnvironment = serverEnvironment;
            _errorLookup = errorLookup;
            _messageBus = messageBus;
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var requestItem = inDom.GetNotNullRequestItem(_errorLookup);
            string userId = requestItem.GetItemProperty("user_id");
            string templateId = requestItem.GetItemProperty("template");
            // The XPath matches the first parameters element under any Item in the whole request;
            // if there is none, the node is null and CreateJobMain throws.
            XmlNode parameterNode = inDom.SelectSingleNode(@"//Item/parameters");

            CreateJobMain(userId, templateId, parameterNode);
        }

        private void CreateJobMain(string user_id, string templateId, XmlNode parameters)
        {
            // templateId is not checked here.
            if (user_id == null) throw new ArgumentNullException("user_id");
            if (parameters == null) throw new ArgumentNullException("parameters");

            // The elevated identity lasts until the end of the block, so both the database insert
            // and the publish run under it.
            using (_securityPermissions.GrantIdentity(SystemIdentities.JobManager))
            {
                // InnerXml keeps the children of parameters, not the element itself, as one string
                // property.
                QueueMessage<JobMessage> message = CreateJobItemQueueMessage(user_id, templateId, parameters.InnerXml);

                _messageBus.Publish(message);
            }
        }

        private string CreateJobItemInDb(string userId, string templateId, string parameters)
        {
            Item newJobItem = _innovator.newItem("cjs_Job", "add");
            newJobItem.setProperty("user_id", userId);
            newJobItem.setProperty("template", templateId);
            newJobItem.setProperty("parameters", parameters);
            newJobItem = newJobItem.apply();
            if (newJobItem.isError())
            {
                throw new InnovatorServerException(newJobItem.ToString());
            }

            return newJobItem.getID();
        }

        private QueueMessage<JobMessage> CreateJobItemQueueMessage(string userId, string templateId, string parameters)
        {
            string newJobId = CreateJobItemInDb(userId, templateId, parameters);
            string loginName = GetLoginNameForUser(userId);

            var message = new JobMessage(newJobId, loginName);
            // Each message gets a fresh Guid and records the database name and loopback URL
            // alongside the job id and login name.
            return new QueueMessage<JobMessage>(Guid.NewGuid(), _serverConnection.GetDatabaseName(), _serverEnvironment.LoopbackUrl.ToString(), message);
        }

        private string GetLoginNameForUser(string userId)
        {
            return _actionProcessor.Process(new GetLoginName(userId));
        }
    }
}
