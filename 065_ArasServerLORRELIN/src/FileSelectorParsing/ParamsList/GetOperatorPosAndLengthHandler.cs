/*
 * Finds where the assignment operator sits in one parameter segment and returns its index and
 * length, or null for a blank segment.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Aras.Mediator;
    using Aras.Server.Core.Abstractions.Internal;

    internal sealed class GetOperatorPosAndLengthHandler : IActionHandler<GetOperatorPosAndLength, Tuple<int, int>>
    {
        private readonly IErrorLookup _errorLookup;

        public GetOperatorPosAndLengthHandler(IErrorLookup errorLookup)
        {
            this._errorLookup = errorLookup;
        }

        public Tuple<int, int> Invoke(GetOperatorPosAndLength action)
        {
            string param = action.Param;
            Tuple<int, int> result = null;

            if (string.IsNullOrWhiteSpace(param))
            {
                return result;
            }

            // Only "=" is recognised. The regex needs at least one non-quote character directly
            // before an '=', so "=1" or a segment without '=' falls through to the exception.
            string[] possibleOperators = new[] { "=" };
            foreach (var op in possibleOperators)
            {
                string expr = string.Format(CultureInfo.InvariantCulture, "[^\"\']+{0}", op);

                if (!Regex.IsMatch(param, expr))
                {
                    continue;
                }

                // IndexOf returns the first '=', which may come before the one the regex matched.
                // For "a = 'x'" the result is (2, 1).
                var position = param.IndexOf(op, StringComparison.OrdinalIgnoreCase);
                if (position < 0)
                {
                    continue;
                }

                result = new Tuple<int, int>(position, op.Length);

                return result;
            }

            throw new ArgumentException(
                string.Format(
                    CultureInfo.InvariantCulture,
                    this._errorLookup.Lookup("LORRELIN_FileSelectorParserCanNotRecognizeOperator"),
                    (object)param));
        }
    }
}
