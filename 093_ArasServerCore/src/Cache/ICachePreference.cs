namespace Aras.Server.Core
{
	/// <summary>Preference items, through the server cache.</summary>
	public interface ICachePreference
	{
		/// <summary>The LORRELIN preference of the identity; null when it has none.</summary>
		LorrelinPreferenceInfo GetLorrelinPreferenceByIdentity(string identityId);
	}

	/// <summary>The cached LORRELIN preference settings that the server reads.</summary>
	public class LorrelinPreferenceInfo
	{
		public bool UseLegacy3dViewFiles { get; set; }
	}
}
