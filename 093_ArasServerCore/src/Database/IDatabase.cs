using System;
using System.Collections.Generic;
using System.Data;

namespace Aras.Server.Core
{
	/// <summary>
	/// The per-scope database state: the current database id, its main connection and every
	/// connection that takes part in the scope's transactions.
	/// </summary>
	public interface IDatabase : IDisposable
	{
		string Id { get; }

		string DatabaseConnectType { get; set; }

		Dictionary<InnovatorDatabase, int> ActiveDatabases { get; set; }

		InnovatorDatabase InnDatabase { get; set; }

		bool IsFederatedPropertyExists { get; }

		bool IsDiscoverablePropertyExists { get; }

		/// <summary>A null databaseId is taken from the token or the DATABASE header.</summary>
		void InitDataBase(IInnovatorContext context, string databaseId = null);

		IInnovatorDatabase InitGlobalDBVariables(string databaseId, IsolationLevel isolationLevel = IsolationLevel.Unspecified, ApplicationIntent applicationIntent = ApplicationIntent.ReadWrite);

		InnovatorDatabase GetDatabase();

		/// <summary>flag 0x01 opens the connection, 0x02 enlists it; null on any failure.</summary>
		InnovatorDatabase GetDatabase(int flag);

		InnovatorDatabase GetDatabaseOrThrowException(DatabaseGetType type);

		void CloseDBConnections();

		string GenerateTableName(string itemTypeName);

		void RebuildUniqueConstraintOnTable(ItemTypeInfo itemType);

		void AddToUniqueConstraint(string itemTypeId, string tableName, string propertyId, string columnName);

		void RemoveFromUniqueConstraint(string itemTypeId, string tableName, string propertyId);

		void DropUniqueConstraint(string tableName);
	}
}
