/*
 * The two compilable method languages, stored as short: CSharp is 0 and VisualBasic is 1.
 */
namespace Aras.Server.MethodEvaluation.MethodTypes
{
  internal enum CompilableServerMethodType : short
  {
    CSharp,
    VisualBasic
  }
}
