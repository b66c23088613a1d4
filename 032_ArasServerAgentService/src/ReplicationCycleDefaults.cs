/*
 * Groups fixed defaults for the replication cycle as compile-time constants: one user name and
 * four integers.
 */
namespace Aras.Server.Agent.Service;

public static class ReplicationCycleDefaults
{
    public const string User = "vadmin";
    public const int Interval = 60;
    public const int MaxBatch = 25;
    public const int MaxPending = 50;
    public const int VaultTimeout = 5000;
}
