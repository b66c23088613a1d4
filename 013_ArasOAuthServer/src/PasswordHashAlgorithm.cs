/*
 * Value type holding a hash algorithm name; a default instance has a null name.
 */
namespace Aras.OAuth.Server
{
    internal struct PasswordHashAlgorithm
    {
        internal string AlgorithmName { get; }

        public PasswordHashAlgorithm(string algorithmName)
        {
            AlgorithmName = algorithmName;
        }
    }
}
