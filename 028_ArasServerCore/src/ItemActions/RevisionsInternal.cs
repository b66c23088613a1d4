using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// The revision sequence of an item type: the revision text of its Revision item (such as
	/// "A B C"), its revisions separated by spaces or commas.
	/// </summary>
	internal sealed class RevisionsInternal : IRevisions
	{
		private readonly IDatabase _database;
		private readonly IErrorLookup _errorLookup;

		public RevisionsInternal(IDatabase database, IErrorLookup errorLookup)
		{
			_database = database;
			_errorLookup = errorLookup;
		}

		public string GetFirstRevision(ItemTypeInfo itemType) => GetSequence(itemType).FirstOrDefault();

		public void ValidateRevision(ItemTypeInfo itemType, string revision)
		{
			if (!GetSequence(itemType).Contains(revision))
			{
				throw new InnovatorServerException(_errorLookup.Lookup("InvalidRevision", revision, itemType.Name));
			}
		}

		/// <summary>The revision after the given one; the last one (or one outside the sequence) stays.</summary>
		internal string GetNextRevision(ItemTypeInfo itemType, string revision)
		{
			var sequence = GetSequence(itemType);
			int index = sequence.IndexOf(revision);
			return index >= 0 && index + 1 < sequence.Count ? sequence[index + 1] : revision;
		}

		private List<string> GetSequence(ItemTypeInfo itemType)
		{
			var db = _database.InnDatabase;
			using var rs = db.ExecuteSelectCommand("SELECT [REVISION] FROM " + db.GetTableName("Revision") + " WHERE [ID]=@id",
				new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, itemType.Revisions } });
			return (rs.Eof ? string.Empty : rs.GetValue<string>("REVISION") ?? string.Empty)
				.Split(new[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	}
}
