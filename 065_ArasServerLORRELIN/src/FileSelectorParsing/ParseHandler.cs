/*
 * Parses a file selector. Text starting with "<Item" is passed through as legacy syntax. Otherwise
 * the first dot outside quotes starts a function call ".name(params)", which must end the string.
 * The path before the dot becomes LegacySyntax, and the handler found in the supplied map is
 * called with the parsed parameters to give FunctionResult. GetTextBeforeSymbol cuts out the name
 * and the bracketed list, GetParamsList parses the list, and errors are thrown as
 * ArgumentException.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Aras.Mediator;
    using Aras.Server.Core.Abstractions.Internal;
    using Aras.Server.Lorrelin.FileSelectorParsing.ParamsList;

    internal sealed class ParseHandler : IActionHandler<Parse, FileSelector>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public ParseHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            this._errorLookup = errorLookup;
            this._actionProcessor = actionProcessor;
        }

        public FileSelector Invoke(Parse action)
        {
            string originalSyntax = action.OriginalSyntax;
            Dictionary<string, FunctionHandler> functionHandlers = action.FunctionHandlers;

            if (Regex.IsMatch(originalSyntax, "^\\s*<Item"))
            {
                return new FileSelector(originalSyntax, string.Empty, string.Empty);
            }

            int pathLength = originalSyntax.Length;
            var isInsideQuotas = false;
            char lastQuota = '_';

            // Quoted characters are skipped, so a dot inside quotes does not count. Without any
            // unquoted dot the whole text is returned as legacy syntax.
            for (int i = 0; i < pathLength; i++)
            {
                char currentChar = originalSyntax[i];
                if (isInsideQuotas)
                {
                    isInsideQuotas = !(currentChar == lastQuota);
                    continue;
                }

                if (Constants.PossibleQuotas.Contains(currentChar))
                {
                    isInsideQuotas = true;
                    lastQuota = currentChar;
                    continue;
                }

                if (currentChar != '.')
                {
                    continue;
                }

                var currentDotPos = i;

                Tuple<string, int> funcNameResult = this._actionProcessor.Process(
                    new GetTextBeforeSymbol(
                        originalSyntax,
                        pathLength,
                        '(',
                        currentDotPos));

                // The name keeps the dot at i and any spaces before '(', and Item2 is the index of
                // that '('. For "docs.f(a=1)" the result is (".f", 6).
                string funcName = funcNameResult.Item1;
                currentDotPos = funcNameResult.Item2;

                FunctionHandler functionHandler;
                if (!functionHandlers.TryGetValue(funcName, out functionHandler))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            this._errorLookup.Lookup("LORRELIN_FileSelectorParserUnknownFunction"),
                            (object)funcName,
                            (object)i));
                }


                // Starting at the '(' pushes it on the bracket stack, so the scan stops at its
                // matching ')'. For the example it returns ("(a=1", 10).
                Tuple<string, int> paramListResult = this._actionProcessor.Process(
                    new GetTextBeforeSymbol(
                        originalSyntax,
                        pathLength,
                        ')',
                        currentDotPos));

                string paramStr = paramListResult.Item1.Trim();
                currentDotPos = paramListResult.Item2;
                // Drops the leading '(' and moves past the ')' so the trailing-text check sees
                // only what follows the call.
                paramStr = paramStr.Substring(1);
                currentDotPos++;

                if (currentDotPos < pathLength && !string.IsNullOrEmpty(originalSyntax.Substring(currentDotPos).Trim()))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            this._errorLookup.Lookup("LORRELIN_FileSelectorParserFunctionMustBeInTheEnd"),
                            (object)funcName));
                }

                List<FunctionParam> funcParams = this._actionProcessor.Process(
                    new GetParamsList(paramStr));

                // Everything before the dot is the path, "docs" in the example.
                string normalPath = originalSyntax.Remove(i);

                // A map entry with a null handler makes the selector be treated as legacy syntax,
                // after its parameters have still been validated.
                if (functionHandler == null)
                {
                    return new FileSelector(originalSyntax, string.Empty, string.Empty);
                }

                var funcResult = functionHandler(funcParams);

                return new FileSelector(normalPath, funcResult, originalSyntax);
            }

            return new FileSelector(originalSyntax, string.Empty, string.Empty);
        }
    }
}
