/*
 * Queues post methods, promotion e-mails and workflow e-mails during a request, and runs each
 * queue when its Transaction method is called. The add methods only store what they are given, and
 * the Has methods report whether a queue has work. Each run method first empties its queue through
 * Dequeue, then works on the snapshot. Post methods and promotion e-mails check each response for
 * a fault and throw on the first one.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Mailing.Abstractions.Internal.SendEmailIdentity;
using Aras.Server.Mailing.Abstractions.Internal.ValidateSendEmail;

namespace Aras.Server.Core
{
    /// <summary>
    /// The work a request queues for after its main transaction: the post methods of promotions run
    /// as the server methods they name, on their items (as the server's own steps, whoever may run
    /// the method); the e-mails of a promotion are the State
    /// EMail rows of the new state, each EMail Message sent to its target identity for every
    /// promoted item; the workflow e-mails go to their identities. Each run throws the first fault.
    /// No part queues changed items or merge locks in a transaction, so the relationship check and
    /// the merge unlock find nothing to do.
    /// </summary>
    internal sealed class TransactionInternal : ITransaction
    {
        private readonly List<XmlElement> _postMethods = new();
        private readonly List<(string StateId, string ItemXml)> _promoteEmails = new();
        private readonly List<WorkflowEmail> _workflowEmails = new();
        private readonly IActionProcessor _actionProcessor;
        private readonly Lazy<IApplyMethod> _applyMethod;
        private readonly IErrorLookup _errorLookup;
        private readonly IDatabase _database;
        private readonly ICacheIdentity _cacheIdentity;

        public TransactionInternal(IActionProcessor actionProcessor, Lazy<IApplyMethod> applyMethod, IErrorLookup errorLookup, IDatabase database, ICacheIdentity cacheIdentity)
        {
            _actionProcessor = actionProcessor;
            _applyMethod = applyMethod;
            _errorLookup = errorLookup;
            _database = database;
            _cacheIdentity = cacheIdentity;
        }

        public void TransactionAddPostMethod(XmlElement item, string methodName, string toStateId, string transitionId)
        {
            // The item is copied into its own document, so setting the action does not touch the
            // caller's element, and later changes to that element do not reach the queued copy.
            var methodItem = BaseXml.CreateNewXMLDocument(item.OuterXml).DocumentElement;
            methodItem.SetAttribute("action", methodName);
            _postMethods.Add(methodItem);
        }

        public bool TransactionAddPromoteEmail(string stateId, string transitionId, string itemXml)
        {
            // Always accepts the e-mail and returns true.
            _promoteEmails.Add((stateId, itemXml));
            return true;
        }

        public void AddWorkflowEmail(WorkflowEmail workflowEmail)
        {
            _workflowEmails.Add(workflowEmail);
        }

        public bool HasPostMethods() => _postMethods.Count > 0;

        public bool HasPromoteEmails() => _promoteEmails.Count > 0;

        public bool HasWorkflowEmails() => _workflowEmails.Count > 0;

        public void TransactionExecutePostMethods()
        {
            // The queue is emptied before the first method runs. A method that queues more post
            // methods therefore adds them for a later run, and a fault drops the methods not yet
            // run.
            foreach (var item in Dequeue(_postMethods))
            {
                var outDom = BaseXml.CreateNewXMLDocument();
                // The whole copied document is passed as the request: the item with the action
                // that TransactionAddPostMethod set on it.
                _applyMethod.Value.ApplyMethodInternal(item.OwnerDocument, outDom);
                if (Soap.HasAnyFault(outDom))
                {
                    throw new InnovatorServerException(outDom);
                }
            }
        }

        public void TransactionSendPromoteEmails()
        {
            var db = _database.InnDatabase;
            foreach (var (stateId, itemXml) in Dequeue(_promoteEmails))
            {
                var items = BaseXml.CreateNewXMLDocument(itemXml).DocumentElement;
                // An idlist attribute names several promoted items, e.g. "A,B" gives two ids;
                // without it, the single id attribute is used.
                var ids = items.HasAttribute("idlist") ? items.GetAttribute("idlist").Split(',') : new[] { items.GetAttribute("id") };
                var emails = new List<(XmlElement Email, string Target)>();
                // All e-mail rows of the state are read in SORT_ORDER, and the reader is closed
                // before any e-mail is sent.
                using (var rs = db.ExecuteSelectCommand("SELECT m.[SUBJECT],m.[BODY_PLAIN],m.[BODY_HTML],m.[QUERY_STRING],m.[FROM_USER],s.[TARGET] FROM " + db.GetTableName("State EMail")
                    + " s INNER JOIN " + db.GetTableName("EMail Message") + " m ON m.[ID]=s.[RELATED_ID] WHERE s.[SOURCE_ID]=@state_id ORDER BY s.[SORT_ORDER]",
                    new InnovatorDBCommandParameterCollection { { "@state_id", InnovatorDataType.String, stateId } }))
                {
                    for (; !rs.Eof; rs.MoveNext())
                    {
                        var email = BaseXml.CreateNewXMLDocument("<Item type=\"EMail Message\"/>").DocumentElement;
                        foreach (var property in new[] { "subject", "body_plain", "body_html", "query_string", "from_user" })
                        {
                            email.SetItemProperty(property, rs.GetValue<string>(property.ToUpperInvariant()));
                        }

                        emails.Add((email, rs.GetValue<string>("TARGET")));
                    }
                }

                // Each e-mail goes once for every promoted item, e-mail by e-mail. Two rows and
                // the ids "A,B" make four sends, with both items done for the first e-mail before
                // the second.
                foreach (var (email, target) in emails)
                {
                    foreach (var id in ids)
                    {
                        var item = BaseXml.CreateNewXMLDocument("<Item/>").DocumentElement;
                        item.SetAttribute("type", items.GetAttribute("type"));
                        item.SetAttribute("id", id);
                        var responseDom = BaseXml.CreateNewXMLDocument();
                        // The TARGET column holds an identity id, which is turned into the
                        // identity name that the send takes.
                        _actionProcessor.Process(new ValidateAndSendEmail(item, email, _cacheIdentity.GetIdentityInfo(CriteriaType.Id, target).Name, responseDom));
                        if (Soap.HasAnyFault(responseDom))
                        {
                            throw new InnovatorServerException(responseDom);
                        }
                    }
                }
            }
        }

        public void TransactionSendWorkflowEmails()
        {
            foreach (var email in Dequeue(_workflowEmails))
            {
                // Each queued e-mail goes to the identity named in it, with its own subject,
                // bodies and sender.
                _actionProcessor.Process(new SendEmailToIdentity(email.IdentityName, email.Subject, email.PlainBody, email.HtmlBody, email.FromUser));
            }
        }

        public void TransactionCheckItemsRelationshipsInternal()
        {
        }

        public void UnlockMerge()
        {
        }

        private static List<T> Dequeue<T>(List<T> queue)
        {
            // Copies the items out and clears the list in one step, so the caller iterates a
            // snapshot that later additions cannot change.
            var queued = queue.ToList();
            queue.Clear();
            return queued;
        }
    }
}
