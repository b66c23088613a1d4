using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The work one request leaves for after its main database transaction: post methods, promote
	/// and workflow e-mails, the relationship check before commit, and the merge locks to release.
	/// </summary>
	public interface ITransaction
	{
		/// <summary>Queues the named method to run on the item after the main transaction commits.</summary>
		void TransactionAddPostMethod(XmlElement item, string methodName, string toStateId, string transitionId);

		/// <summary>Queues the e-mails of a state or transition for the items; false when it could not be queued.</summary>
		bool TransactionAddPromoteEmail(string stateId, string transitionId, string itemXml);

		void AddWorkflowEmail(WorkflowEmail workflowEmail);

		bool HasPostMethods();
		bool HasPromoteEmails();
		bool HasWorkflowEmails();

		void TransactionExecutePostMethods();
		void TransactionSendPromoteEmails();
		void TransactionSendWorkflowEmails();

		/// <summary>Checks the relationships of the items changed in this transaction, before commit.</summary>
		void TransactionCheckItemsRelationshipsInternal();

		/// <summary>Releases the locks taken for merges in this request; runs on every path.</summary>
		void UnlockMerge();
	}
}
