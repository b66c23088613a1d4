  /*
   * Holds constant assembly identity strings, each made of a simple assembly name followed by the
   * same public key, so other code can name these assemblies by their full strong name.
   */
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// The class is declared outside any namespace, so the CA1050 analyzer warning is suppressed
  /// here.
  /// </summary>
  [SuppressMessage("Design", "CA1050:Declare types in namespaces", Justification = "<Pending>")]
  internal static class AssemblyName
  {
    /// <summary>
    /// Starts with a space so that each concatenation below yields "Name, PublicKey=..." in the
    /// usual assembly name format.
    /// </summary>
    private const string Aras = " PublicKey=0024000004800000940000000602000000240000525341310004000001000100c34144f6bb94c9ac4d36f705e7d833ee26a686744692d59ab30503318705cbc6cbfc0ee0c490d8b6bd9890d7519e37ac0b27ef6428adc0c1e6ed2d38ab0e45592c1ae297435d920f8126db863151dd23ce62545838b3be7dc9b3831558d792d265a5b4c1bcf242e46c258390db623b7c9370ed392e2bce61fe3fbc9ab6e159ca";
    public const string ArasVaultServerPluginsAzureBlobStorage = "Aras.Vault.Server.Plugins.AzureBlobStorage," + Aras;
    public const string ArasVaultServer = "Aras.Vault.Server," + Aras;
    public const string ArasVaultServerUnitTests = "Aras.Vault.Server.UnitTests," + Aras;
    public const string ArasVaultServerPluginsAzureBlobStorageUnitTests = "Aras.Vault.Server.Plugins.AzureBlobStorage.UnitTests," + Aras;
    public const string ArasVaultServerPluginsSimpleFileUpload = "Aras.Vault.Server.Plugins.SimpleFileUpload," + Aras;
    public const string ArasVaultServerPluginsSimpleFileUploadUnitTests = "Aras.Vault.Server.Plugins.SimpleFileUpload.UnitTests," + Aras;
  }
