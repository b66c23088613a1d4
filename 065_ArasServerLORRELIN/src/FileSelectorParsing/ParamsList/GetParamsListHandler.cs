/*
 * Splits a parameter list on semicolons outside quotes and brackets and turns each non-blank
 * segment into a FunctionParam. Each segment is cut by GetTextBeforeSymbol, and its '=' is found
 * by GetOperatorPosAndLength. The name and value are then checked by regex, and TrimQuotedValue
 * removes the value's quotes. Any invalid segment throws ArgumentException; an empty string yields
 * an empty list.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Aras.Mediator;
    using Aras.Server.Core.Abstractions.Internal;

    internal sealed class GetParamsListHandler : IActionHandler<GetParamsList, List<FunctionParam>>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IErrorLookup _errorLookup;

        public GetParamsListHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup)
        {
            this._actionProcessor = actionProcessor;
            this._errorLookup = errorLookup;
        }

        public List<FunctionParam> Invoke(GetParamsList action)
        {
            string paramsStr = action.ParamsStr;
            List<FunctionParam> parameters = new List<FunctionParam>();

            var pathLength = paramsStr.Length;
            for (int currentPosition = 0; currentPosition < pathLength; currentPosition++)
            {
                Tuple<string, int> paramResult = this._actionProcessor.Process(
                    new GetTextBeforeSymbol(
                        paramsStr,
                        pathLength,
                        ';',
                        currentPosition));

                string param = paramResult.Item1.Trim();
                // Item2 is the index of the ';' or pathLength, and the loop increment steps past
                // it. For "a=1; b='x;y'" the first call returns ("a=1", 3); the second starts at
                // 4, and the quoted ';' keeps " b='x;y'" whole.
                currentPosition = paramResult.Item2;

                Tuple<int, int> operatorResult = this._actionProcessor.Process(
                    new GetOperatorPosAndLength(param));

                // Null only comes from a blank segment, so empty parts such as a trailing ';' or
                // the gap in "a=1;;b=2" are skipped.
                if (operatorResult == null)
                {
                    continue;
                }

                // Это имя атрибута (левая)
                string name = param.Substring(0, operatorResult.Item1).Trim();
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            this._errorLookup.Lookup("LORRELIN_FileSelectorParserParamNameIsEmpty"), (object)param));
                }

                // Names start with a letter or "xp-" and continue with letters, digits or
                // underscores, compared case-insensitively.
                string pattern = "^([a-z]|(xp\\-))[a-z0-9_]*$";
                if (!Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            this._errorLookup.Lookup("LORRELIN_FileSelectorParserParamNameContainsWrongSymbols"),
                            (object)param, 
                            (object)pattern));
                }

                string operatorValue = param.Substring(operatorResult.Item1, operatorResult.Item2);

                string value = param.Substring(operatorResult.Item1 + operatorResult.Item2).Trim();

                // The value must be a whole double-quoted string, a whole single-quoted string, or
                // unquoted text with no '=' and no quote of either kind; "'a'b" fails.
                pattern = "^((\"[^\"]*\")|('[^']*')|([^='\"]*))$";
                if (!Regex.IsMatch(value, pattern))
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            this._errorLookup.Lookup("LORRELIN_FileSelectorParserParamValueContainsWrongSymbols"),
                            (object)param,
                            (object)pattern));
                } 

                // Quoted values lose their quotes here, so 'x;y' is stored as x;y.
                value = this._actionProcessor.Process(
                    new TrimQuotedValue(value));

                var functionParam = new FunctionParam(name, operatorValue, value);

                parameters.Add(functionParam);
            }
            
            return parameters;
        }
    }
}
