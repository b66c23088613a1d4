using System.IO;
using System.Reflection;

namespace CryptoKey
{
  public static class Provider
    {

    /// <summary>
    /// Each get rereads the resource; nothing is cached.
    /// </summary>
    public static string RsaPublicKeyXmlString
    {
      get
      {
        // Scheiden we xml uit de resource string, vaste manier van werken voor elke embedded resource.
        Assembly self = Assembly.GetExecutingAssembly();
        // An empty resource list makes resources[0] throw.
        string[] resources = self.GetManifestResourceNames();
        using StreamReader streamReader = new(self.GetManifestResourceStream(resources[0]));
        return streamReader.ReadToEnd();
      }
    }
  }
}
