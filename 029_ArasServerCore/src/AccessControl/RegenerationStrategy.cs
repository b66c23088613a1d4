/*
 * Two regeneration strategies: All is 0 and the default, OnlySelf is 1.
 */
namespace Aras.Server.Core.AccessControl
{
	internal enum RegenerationStrategy
	{
		All,
		OnlySelf
	}
}
