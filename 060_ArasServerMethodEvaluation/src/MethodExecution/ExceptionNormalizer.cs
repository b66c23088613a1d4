using System;
using Aras.Server.Core;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
    internal interface IExceptionNormalizer
    {
        bool TryGetValidException(InnovatorDatabaseException exception, out Exception validException);
    }

    /// <summary>
    /// Turns a database failure inside a method into the server fault the client is given.
    /// </summary>
    internal class ExceptionNormalizer : IExceptionNormalizer
    {
        public bool TryGetValidException(InnovatorDatabaseException exception, out Exception validException)
        {
            validException = new InnovatorServerException(exception.Message, exception);
            return true;
        }
    }
}
