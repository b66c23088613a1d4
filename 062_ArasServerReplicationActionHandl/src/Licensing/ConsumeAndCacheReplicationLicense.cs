using Aras.Mediator;
using Aras.Server.Licensing;

namespace Aras.Server.Replication.Licensing
{
  /// <summary>Consumes the replication feature licence once per process; throws an InnovatorServerException when it is refused.</summary>
  internal sealed record ConsumeAndCacheReplicationLicense : IAction;

  internal sealed class ConsumeAndCacheReplicationLicenseHandler : IActionHandler<ConsumeAndCacheReplicationLicense>
  {
    private const string FeatureName = "Aras.Replication";
    private static volatile bool _consumed;
    private readonly ILicenseManager _licenseManager;

    public ConsumeAndCacheReplicationLicenseHandler(ILicenseManager licenseManager)
    {
      _licenseManager = licenseManager;
    }

    public void Invoke(ConsumeAndCacheReplicationLicense action)
    {
      // Only a licence the licence service granted is cached; a refusal is asked again next time.
      if (!_consumed)
      {
        _licenseManager.ConsumeLicense(FeatureName);
        _consumed = true;
      }
    }
  }
}
