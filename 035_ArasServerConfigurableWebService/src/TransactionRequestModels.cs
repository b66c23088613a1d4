/*
 * Request bodies for committing or rolling back a transaction, bound by System.Text.Json. The
 * transaction id and file content type use snake_case JSON names set by JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace Aras.Server.ConfigurableWebServices
{
	class CommitTransactionFile
	{
		public string Id { get; set; }
		public string Name { get; set; }
		[JsonPropertyName("content_type")]
		public string ContentType { get; set; }
	}

	class CommitTransactionRequestModel
	{
		[JsonPropertyName("transaction_id")]
		public string TransactionId { get; set; }
		public CommitTransactionFile[] Files { get; set; }
	}

	class RollbackTransactionRequestModel
	{
		[JsonPropertyName("transaction_id")]
		public string TransactionId { get; set; }
	}
}
