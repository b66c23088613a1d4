/*
 * Declares an exception type whose three constructors pass any message and inner exception
 * straight to the base Exception.
 */
using System;

namespace Aras.Server.ItemAnalysis
{
    public class ItemAnalysisEngineException : Exception
    {
        public ItemAnalysisEngineException() {}

        public ItemAnalysisEngineException(string message) : base(message) {}

        public ItemAnalysisEngineException(string message, Exception innerException) : base(message, innerException) {}
    }
}
