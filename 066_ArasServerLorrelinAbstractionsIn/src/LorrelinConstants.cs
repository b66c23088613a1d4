/*
 * Holds one shared fixed identifier string, LORRELINGeneralPreferenceId, for lookups.
 */
namespace Aras.Server.Lorrelin.Abstractions.Internal
{
    public sealed class LorrelinConstants
    {
        public const string LORRELINGeneralPreferenceId = "860853CB7F3E44649AD4FC4F443F35A7";
    }
}
