/*
 * Memberless context. The private constructor makes Instance the only object.
 */
namespace Aras.Server.Core.AccessControl.Mandatory.Queries
{
    internal sealed class EmptyContext
    {
		
        private EmptyContext() { }

        public static EmptyContext Instance { get; } = new EmptyContext();
    }
}
