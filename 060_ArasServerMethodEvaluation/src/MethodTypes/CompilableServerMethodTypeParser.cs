/*
 * Maps a method type string, ignoring case, to C# or Visual Basic. It returns false with the C#
 * default for null, blank or unrecognized input.
 */
namespace Aras.Server.MethodEvaluation.MethodTypes
{
    internal static class CompilableServerMethodTypeParser
    {
        public static bool TryParse(string methodType, out CompilableServerMethodType serverMethodType)
        {
            if (string.IsNullOrWhiteSpace(methodType))
            {
                serverMethodType = CompilableServerMethodType.CSharp;
                return false;
            }

            // The upper-cased input is searched for as a substring of the semicolon-joined list.
            // For example, cs becomes CS and is found, and the C# list is checked before the
            // Visual Basic one.
            if ("C#;CS;CSHARP".Contains(methodType.ToUpperInvariant()))
            {
                serverMethodType = CompilableServerMethodType.CSharp;
                return true;
            }
            if ("VB;VBS;VISUALBASIC;VBSCRIPT".Contains(methodType.ToUpperInvariant()))
            {
                serverMethodType = CompilableServerMethodType.VisualBasic;
                return true;
            }

            serverMethodType = CompilableServerMethodType.CSharp;
            return false;
        }
    }
}
