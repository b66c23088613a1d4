namespace Aras.Server.Core
{
	/// <summary>
	/// SQL Server's application locks (sp_getapplock), owned by the current transaction: the lock
	/// is given up at its commit or rollback at the latest.
	/// </summary>
	public class SQLServerDatabaseLocker : ILockerWithTimeout
	{
		private readonly InnovatorDatabase _database;

		public SQLServerDatabaseLocker(InnovatorDatabase database)
		{
			_database = database;
		}

		/// <summary>lockResult is sp_getapplock's code: 0 granted, 1 granted after waiting, negative when refused.</summary>
		public object TryGetLock(string lockName, int timeoutMilliseconds, ref int lockResult)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@resource", InnovatorDataType.String, lockName },
				{ "@timeout", InnovatorDataType.Integer, timeoutMilliseconds },
			};
			using InnovatorDataSet rs = _database.ExecuteSelectCommand(
				"DECLARE @result int; EXEC @result = sp_getapplock @Resource=@resource, @LockMode='Exclusive', @LockOwner='Transaction', @LockTimeout=@timeout; SELECT @result AS [RESULT]",
				parameters);
			lockResult = rs.GetValue<int>("RESULT");
			return lockResult >= 0 ? lockName : null;
		}

		public void ReleaseLock(object dbLock)
		{
			var parameters = new InnovatorDBCommandParameterCollection { { "@resource", InnovatorDataType.String, (string)dbLock } };
			_database.ExecuteSQL("EXEC sp_releaseapplock @Resource=@resource, @LockOwner='Transaction'", parameters);
		}
	}
}
