using System;

namespace Aras.Server.Core.MethodInvocation.Compilers
{
    /// <summary>Compiles a stored server method into the type its code defines.</summary>
    public interface IServerMethodTypeCompiler
    {
        /// <summary>Throws when the method doesn't compile.</summary>
        Type DoCompile(string methodId);
    }
}
