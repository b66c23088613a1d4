using System.Globalization;

namespace Aras.Server.Core.DBClasses
{
	/// <summary>
	/// A named lock held by the connection's session (sp_getapplock), so servers sharing one database
	/// take turns on the work it guards.
	/// </summary>
	public class SQLServerDatabaseLocker : ILockerWithTimeout
	{
		private readonly InnovatorDatabase _database;

		public SQLServerDatabaseLocker(InnovatorDatabase database)
		{
			_database = database;
		}

		/// <summary>
		/// Waits up to timeoutMilliseconds for the lock; lockResultCode is sp_getapplock's answer (0
		/// granted, 1 granted after waiting, negative not granted). The key to release is null when
		/// the lock was not granted.
		/// </summary>
		public object TryGetLock(string key, int timeoutMilliseconds, ref int lockResultCode)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@resource", InnovatorDataType.String, key },
				{ "@timeout", InnovatorDataType.Integer, timeoutMilliseconds },
			};
			using InnovatorDataSet rs = _database.ExecuteSelectCommand(
				"DECLARE @result INT\r\nEXEC @result = sp_getapplock @Resource = @resource, @LockMode = 'Exclusive', @LockOwner = 'Session', @LockTimeout = @timeout\r\nSELECT @result",
				parameters);
			lockResultCode = System.Convert.ToInt32(rs[0], CultureInfo.InvariantCulture);
			return lockResultCode >= 0 ? key : null;
		}

		public void ReleaseLock(object lockKey)
		{
			var parameters = new InnovatorDBCommandParameterCollection { { "@resource", InnovatorDataType.String, (string)lockKey } };
			_database.ExecuteSQL("EXEC sp_releaseapplock @Resource = @resource, @LockOwner = 'Session'", parameters);
		}

		/// <summary>What an sp_getapplock answer means.</summary>
		public static string GetLockResultMessageBasedOnTheReturnCode(int lockResultCode)
		{
			switch (lockResultCode)
			{
				case 0: return "The lock was granted.";
				case 1: return "The lock was granted after waiting for other locks to be released.";
				case -1: return "The lock request timed out.";
				case -2: return "The lock request was canceled.";
				case -3: return "The lock request was chosen as a deadlock victim.";
				default: return "The lock request failed (sp_getapplock returned " + lockResultCode.ToString(CultureInfo.InvariantCulture) + ").";
			}
		}
	}
}
