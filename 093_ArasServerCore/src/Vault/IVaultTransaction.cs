using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The vault file work of a request: files to clone and delete, done before the commit and
	/// undone when the request rolls back. Faults are written into the given documents.
	/// </summary>
	public interface IVaultTransaction
	{
		bool HasFilesToClone { get; }

		bool HasFilesToDelete { get; }

		void ClonePhysicalFiles(XmlDocument outDom);

		void DeletePhysicalFiles(ref XmlDocument outDom);

		void ConfirmAddFiles(XmlDocument outDom);

		/// <summary>Removes the deleted files for good, after the commit.</summary>
		void ConfirmDeleteFiles();

		void DeleteClonedFiles(XmlDocument outDom);

		void RestoreDeletedFiles(ref XmlDocument outDom);
	}
}
