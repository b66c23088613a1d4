/*
 * Substitutes each ${name} placeholder in a reference with its value from Variables. Placeholders
 * whose names are unknown are left unchanged.
 */
using Aras.Mediator;
using System.Text.RegularExpressions;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference
{
  internal sealed class PrepareVariablesInReferenceHandler : IActionHandler<PrepareVariablesInReference, string>
  {
    public string Invoke(PrepareVariablesInReference action)
    {
      var reference = action.Reference;
      var variables = action.Variables;
      var result = reference;
      // Matches are taken from the original reference, so inserted values are never rescanned.
      // Replace swaps every copy of a placeholder at its first match.
      for (Match m = Regex.Match(reference, @"\$\{[^\}]*?\}"); m.Success; m = m.NextMatch())
      {
        string val = m.Value;
        int length = val.Length;
        // For example, "${part}" has length 7, and this yields the key "part".
        string key = val.Substring(2, length - 3);
        string varVal;
        if (variables.TryGetValue(key, out varVal))
        {
          result = result.Replace(val, varVal);
        }
      }
      return result;
    }
  }
}
