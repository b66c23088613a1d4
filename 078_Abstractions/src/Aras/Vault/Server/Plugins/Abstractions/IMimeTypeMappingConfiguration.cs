  /*
   * MimeTypeHeader holds one immutable header name and value, and the configuration maps each
   * string key to a read-only collection of them.
   */
  using System.Collections.Generic;

  namespace Aras.Vault.Server.Plugins.Abstractions;

  internal class MimeTypeHeader
  {
    internal string Name { get; }

    internal string Value { get; }

    internal MimeTypeHeader(string name, string value)
    {
      Name = name;
      Value = value;
    }
  }

  internal interface IMimeTypeMappingConfiguration
  {
    IReadOnlyDictionary<string, IReadOnlyCollection<MimeTypeHeader>> MimeTypeHeaders { get; }
  }
