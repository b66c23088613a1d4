/*
 * Holds one parsed name, operator and value from a selector's parameter list; GetParamsListHandler
 * fills it with the value already stripped of quotes.
 */
namespace Aras.Server.Lorrelin.FileSelectorParsing
{
    internal class FunctionParam
    {
        internal string Name { get; set; }

        internal string Operator { get; set; }

        internal string Value { get; set; }

        internal FunctionParam(string name, string operatorValue, string value)
        {
            this.Name = name;
            this.Operator = operatorValue;
            this.Value = value;
        }
    }
}
