/*
 * Holds one shared limit, the maximum login name length.
 */
namespace Aras;

internal static class SharedConstants
{
	internal const int LoginNameMaxLength = 128;
}
