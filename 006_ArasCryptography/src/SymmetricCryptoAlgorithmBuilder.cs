/*
 * Builds an AES-backed ICryptoAlgorithm in a fixed order: Create makes the AES instance, Build
 * sets its key and IV through the overridable GenerateKeyAndVector and wraps it, and GetAlgorithm
 * returns the wrapper. Each step checks the state left by the step before and throws
 * InvalidOperationException when called out of order or twice.
 */
namespace Aras.Cryptography
{
    using System;
    using System.Security.Cryptography;

    internal class SymmetricCryptoAlgorithmBuilder : ICryptoAlgorithmBuilder
    {
        protected ICryptoAlgorithm CryptoAlgorithm { get; set; }
        protected SymmetricAlgorithm SymmetricAlgorithm { get; private set; }

        public void Create()
        {
            if (SymmetricAlgorithm != default)
            {
                throw new InvalidOperationException("Object has already created.");
            }

            SymmetricAlgorithm = new AesCryptoServiceProvider();
        }

        public virtual void Build()
        {
            if (SymmetricAlgorithm == default)
            {
                throw new InvalidOperationException("Object hasn't created yet.");
            }

            if (CryptoAlgorithm != default)
            {
                throw new InvalidOperationException("Object has already built.");
            }

            // Subclasses override this to supply their own key and IV; the default generates
            // random ones.
            GenerateKeyAndVector();
            CryptoAlgorithm = new SymmetricCryptoAlgorithm(SymmetricAlgorithm);
        }

        public ICryptoAlgorithm GetAlgorithm()
        {
            if (CryptoAlgorithm == default)
            {
                throw new InvalidOperationException("Object hasn't built yet.");
            }

            return CryptoAlgorithm;
        }

        protected virtual void GenerateKeyAndVector()
        {
            SymmetricAlgorithm.GenerateKey();
            SymmetricAlgorithm.GenerateIV();
        }

        #region Disposable

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // The wrapper returned by GetAlgorithm shares this instance, so it should not be
                // used after the builder is disposed.
                SymmetricAlgorithm?.Dispose();
            }

            disposed = true;
        }

        ~SymmetricCryptoAlgorithmBuilder()
        {
            // The finalizer passes false, so the managed AES instance is left alone.
            Dispose(false);
        }

        #endregion
    }
}
