/*
 * Separates the no-loop case from every other kind of loop.
 */
#nullable enable
namespace Aras.QueryBuilder.Formatters
{
	internal enum LoopKind
	{
		NoLoop,
		Other,
	}
}
