/*
 * Shared character sets for the file selector parser, plus the FileSelector result that
 * ParseHandler returns.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing
{
    internal sealed class Constants
    {
        public const string PossibleQuotas = "\'\"";
        /// <summary>
        /// Index-aligned with PossibleOpenBrackets: the close bracket at index k pairs with the
        /// open bracket at index k.
        /// </summary>
        public const string PossibleCloseBrackets = ")]";
        public const string PossibleOpenBrackets = "([";
    }

    internal class FileSelector
    {
        internal string LegacySyntax { get; }

        internal string FunctionResult { get; }

        internal string OriginalSyntax { get; }

        internal FileSelector(string legacySyntax, string functionResult, string originalSyntax)
        {
            this.LegacySyntax = legacySyntax;
            this.OriginalSyntax = originalSyntax;
            this.FunctionResult = functionResult;
        }
    }
}
