using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// The vault file work of a request. No part of the server queues files to clone or delete in
    /// it (its contract has no member to queue one), so a request has none: nothing is cloned,
    /// deleted, confirmed or undone.
    /// </summary>
    internal sealed class VaultTransaction : IVaultTransaction
    {
        public bool HasFilesToClone => false;

        public bool HasFilesToDelete => false;

        public void ClonePhysicalFiles(XmlDocument outDom)
        {
        }

        public void DeletePhysicalFiles(ref XmlDocument outDom)
        {
        }

        public void ConfirmAddFiles(XmlDocument outDom)
        {
        }

        public void ConfirmDeleteFiles()
        {
        }

        public void DeleteClonedFiles(XmlDocument outDom)
        {
        }

        public void RestoreDeletedFiles(ref XmlDocument outDom)
        {
        }
    }

    /// <summary>
    /// The server's symmetric ciphers as the download token broker takes them in; the broker calls
    /// none of them, so there is none to give.
    /// </summary>
    internal sealed class SymmetricAlgorithms : Aras.Common.Cryptography.ISymmetricAlgorithms
    {
    }
}
