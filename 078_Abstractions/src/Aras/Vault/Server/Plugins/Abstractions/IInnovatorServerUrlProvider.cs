  using System;

  namespace Aras.Vault.Server.Plugins.Abstractions;

  /// <summary>
  /// Provides a method to retrieve the URL of the Innovator server.
  /// </summary>
  internal interface IInnovatorServerUrlProvider
  {
    /// <summary>
    /// Retrieves the URL of the Innovator server.
    /// </summary>
    Uri GetInnovatorServerUrl();
  }
