/*
 * Bundle provider that builds TypeScript bundle content from the Innovator server for a given
 * database. GetBundleContent queries TypeScript Method and MethodTemplate items and passes them,
 * together with the method checker, to MethodsWrapper, which assembles the bundle text.
 * GetLastModifiedDate runs the server method Core_GetTsMethodsLastModified and returns its result
 * text. Each query gets its own Innovator over a pooled connection.
 */
using Aras.IOM;
using Aras.IOM.ServerExtensions;

namespace Aras.Client.JavaScript
{
    class TypeScriptInnovatorServerBundleProvider : ITypeScriptBundleProvider
    {
        private IServerConnectionPool _connectionPool;
        private ITypeSciptMethodChecker _methodChecker;

        public TypeScriptInnovatorServerBundleProvider(IServerConnectionPool connectionPool, ITypeSciptMethodChecker methodChecker)
        {
            _connectionPool = connectionPool;
            _methodChecker = methodChecker;
        }

        public string GetBundleContent(string database)
        {
            Item methods = GetMethods(database);
            Item templates = GetTemplates(database);
            string bundleContent = MethodsWrapper.GetMethodsBundleFileContent(methods, templates, _methodChecker);
            return bundleContent;
        }

        public string GetLastModifiedDate(string database)
        {
            Innovator innovator = GetInnovator(database);
            Item action = innovator.newItem("Method", "Core_GetTsMethodsLastModified");
            action = action.apply();
            return action.getResult();
        }

        private Item GetMethods(string database)
        {
            Innovator innovator = GetInnovator(database);
            Item methods = innovator.newItem("Method", "get");
            // Only the listed properties are fetched, and method_type limits the query to
            // TypeScript methods.
            methods.setAttribute("select", "name,template,method_code,modified_on");
            methods.setProperty("method_type", "TypeScript");
            methods = methods.apply();

            return methods;
        }

        private Item GetTemplates(string database)
        {
            Innovator innovator = GetInnovator(database);
            Item templates = innovator.newItem("MethodTemplate", "get");
            templates.setAttribute("select", "name,template,modified_on");
            templates.setProperty("method_type", "TypeScript");
            templates = templates.apply();

            return templates;
        }

        private Innovator GetInnovator(string database)
        {
            // The database name is passed as both of the first two arguments, along with the fixed
            // clientadmin argument, for every connection this provider opens.
            IServerConnection conn = _connectionPool.GetServerConnection(database, database, "clientadmin");
            return new Innovator(conn);
        }
    }
}
