using System;
using System.Collections.Generic;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Represents an interface that should be implemented by every converter.
    /// </summary>
    public interface IConverter : IDisposable
    {
        /// <summary>
        ///   Converts a file using specified conversion context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The list of conversion results.</returns>
        /// <remarks>
        /// The <see cref="Convert"/> method is used to convert file from your own source format into another one.
        /// This method can be implemented with a conversion wrapper that uses standard third-party library
        /// to convert a file or by itself as well.
        /// This method should be able to work with any number of files and any number of source formats.
        /// The <see cref="Convert"/> method returns the information about each generated file, such as a file id
        /// and kind of the generated file, based on the conversion rules.
        /// </remarks>
        IList<FileConversionResult> Convert(ConversionContext context);
    }
}
