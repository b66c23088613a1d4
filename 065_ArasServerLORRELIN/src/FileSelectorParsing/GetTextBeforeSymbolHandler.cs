/*
 * Scans a selector string from a start position for an end symbol that is at bracket depth zero
 * and outside quotes, and returns the text before it with the symbol's position. Quote state and a
 * bracket stack are kept across the scan, so symbols nested in quotes or brackets are skipped.
 * Mismatched or unclosed brackets and unclosed quotes raise ArgumentException with a looked-up
 * message.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Aras.Mediator;
    using Aras.Server.Core.Abstractions.Internal;
    using Aras.Server.Lorrelin.FileSelectorParsing.ParamsList;

    internal sealed class GetTextBeforeSymbolHandler : IActionHandler<GetTextBeforeSymbol, Tuple<string, int>>
    {
        private readonly IErrorLookup _errorLookup;

        public GetTextBeforeSymbolHandler(IErrorLookup errorLookup)
        {
            this._errorLookup = errorLookup;
        }

        public Tuple<string, int> Invoke(GetTextBeforeSymbol action)
        {
            string text = action.Text;
            int pathLength = action.PathLength;
            char endSymbol = action.EndSymbol;
            var startPosition = action.StartPosition;
            Stack<char> openBrackets = new Stack<char>();
            
            char lastQuota = '1';
            var isInsideQuotas = false;

            for (int searchPosition = startPosition; searchPosition < pathLength; searchPosition++)
            {
                char currentChar = text[searchPosition];

                // Inside quotes every character is skipped until the same quote character comes
                // back, so a double quote inside single quotes does not close them.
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

                var closeBracketPosition = Constants.PossibleCloseBrackets.IndexOf(currentChar);
                if (closeBracketPosition >= 0)
                {
                    // A close bracket throws when the stack is empty or holds a different kind on
                    // top. When the end symbol is ')', the scan must therefore start at or before
                    // the '(' it closes.
                    var isWrongPos = true;
                    if (openBrackets.Count > 0)
                    {
                        isWrongPos = openBrackets.Pop() != Constants.PossibleOpenBrackets[closeBracketPosition];
                    }

                    if (isWrongPos)
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, this._errorLookup.Lookup("LORRELIN_FileSelectorParserWrongCloseBracketPos"), (object)searchPosition, (object)text));
                    }
                }

                // An open bracket equal to the end symbol is not pushed, so a search for '(' stops
                // at the first unnested one.
                if (Constants.PossibleOpenBrackets.Contains(currentChar) && currentChar != endSymbol)
                {
                    openBrackets.Push(currentChar);
                }

                if (currentChar != endSymbol || openBrackets.Count != 0)
                {
                    continue;
                }

                // The start character is part of the result. Example: for text "(a=1)" with end
                // ')' and start 0, '(' is pushed, popped at index 4, and ("(a=1", 4) is returned.
                var currentPosition = startPosition;
                startPosition = searchPosition;

                return new Tuple<string, int>(text.Substring(currentPosition, searchPosition - currentPosition), startPosition);
            }

            if (isInsideQuotas)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, this._errorLookup.Lookup("LORRELIN_FileSelectorParserUnclosedQuota"), (object)text));
            }

            if (openBrackets.Count > 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, this._errorLookup.Lookup("LORRELIN_FileSelectorParserWrongBracketBalance"), (object)text));
            }

            // No end symbol was found, so the rest of the text is returned with pathLength, which
            // ends the callers' scanning loops.
            var beforeReturn = startPosition;
            startPosition = pathLength;
            return new Tuple<string, int>(text.Substring(beforeReturn), startPosition);
        }
    }
}
