using System.Collections.Generic;
using System.Linq;
using Autofac;
using Aras.Server.Licensing;

namespace Backend.Tests.Support;

/// <summary>
/// A test's own answer of the licence service: the features it names are granted, every other is
/// asked of the stand-in (which refuses). Registered after the server's registrations, so a test
/// begins behind those feature checks; nothing outside the tests registers it.
/// </summary>
public sealed class PassingLicences : ILicenseManager
{
    private readonly ILicenseManager _service = new LicenseManager();
    private readonly HashSet<string> _features;

    private PassingLicences(IEnumerable<string> features)
    {
        _features = new HashSet<string>(features);
    }

    /// <summary>The features consumed so far, in order.</summary>
    public List<string> Consumed { get; } = new List<string>();

    public static PassingLicences Register(ContainerBuilder builder, params string[] features)
    {
        var licences = new PassingLicences(features);
        builder.RegisterInstance<ILicenseManager>(licences);
        return licences;
    }

    public string ConsumeLicense(string featureName)
    {
        if (!_features.Contains(featureName))
        {
            return _service.ConsumeLicense(featureName);
        }

        Consumed.Add(featureName);
        return featureName;
    }

    public string GetServerInfo() => _service.GetServerInfo();

    public string GetFeatureTree() => _service.GetFeatureTree();

    public void UpdateFeatureTree(string encryptedFeatureTree) => _service.UpdateFeatureTree(encryptedFeatureTree);

    public void ImportFeatureLicense(string encryptedFeatureLicense) => _service.ImportFeatureLicense(encryptedFeatureLicense);
}
