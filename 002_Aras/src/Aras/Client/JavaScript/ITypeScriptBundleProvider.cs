/*
 * Gives a database's TypeScript bundle content and its last-modified date as strings.
 */
namespace Aras.Client.JavaScript
{
    internal interface ITypeScriptBundleProvider
    {
        string GetBundleContent(string database);
        string GetLastModifiedDate(string database);
    }
}
