using Aras.Mediator;
using Aras.Server.Licensing;

namespace Aras.Server.Replication.Licensing
{
  /// <summary>Consumes the replication feature licence once per licence service (the server's one); throws an InnovatorServerException when it is refused.</summary>
  internal sealed record ConsumeAndCacheReplicationLicense : IAction;

  internal sealed class ConsumeAndCacheReplicationLicenseHandler : IActionHandler<ConsumeAndCacheReplicationLicense>
  {
    private const string FeatureName = "Aras.Replication";
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ILicenseManager, object> Consumed = new();
    private readonly ILicenseManager _licenseManager;

    public ConsumeAndCacheReplicationLicenseHandler(ILicenseManager licenseManager)
    {
      _licenseManager = licenseManager;
    }

    public void Invoke(ConsumeAndCacheReplicationLicense action)
    {
      // Only a licence the licence service granted is cached; a refusal is asked again next time.
      if (!Consumed.TryGetValue(_licenseManager, out _))
      {
        _licenseManager.ConsumeLicense(FeatureName);
        Consumed.AddOrUpdate(_licenseManager, null);
      }
    }
  }
}
