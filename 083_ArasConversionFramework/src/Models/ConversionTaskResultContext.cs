/*
 * Immutable holder for a conversion outcome: the produced files and an error message, plus a
 * constant property name for it.
 */
using System.Collections.Generic;
using Aras.ConversionFramework.Converter;

namespace Aras.ConversionFramework.Models
{
    public sealed class ConversionTaskResultContext
    {
        public const string PropertyName = "conversion_result";

        public IEnumerable<FileConversionResult> Result { get; }

        public string ErrorMessage { get; }

        public ConversionTaskResultContext(IEnumerable<FileConversionResult> result, string errorMessage)
        {
            Result = result;
            ErrorMessage = errorMessage;
        }
    }
}
