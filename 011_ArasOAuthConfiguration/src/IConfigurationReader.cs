/*
 * Reads the server, token validation and client configurations. For each one it pairs a boolean
 * Has property with a Get method.
 */
namespace Aras.OAuth.Configuration {
    interface IConfigurationReader {
        bool HasServerConfiguration { get; }
        bool HasTokenValidationConfiguration { get; }
        bool HasClientConfiguration { get; }
        ServerConfiguration GetServerConfiguration();
        TokenValidationConfiguration GetTokenValidationConfiguration();
        ClientConfiguration GetClientConfiguration();
    }
}
