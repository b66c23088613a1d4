using System;
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;

namespace Aras.Client
{
    /// <summary>
    /// View engine for Razor pages
    /// </summary>
    internal class InnovatorRazorViewEngine : IRazorViewEngine
    {
        /// <summary>
        /// Instance of <see cref="IRazorViewEngine"/>
        /// </summary>
        private readonly IRazorViewEngine _engine;

        /// <summary>
        /// Initializes a new instance of the <see cref="InnovatorRazorViewEngine"/> class.
        /// </summary>
        /// <param name="engine">An instace of <see cref="IRazorViewEngine"/></param>
        public InnovatorRazorViewEngine(IRazorViewEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Find page
        /// </summary>
        /// <param name="context">An instance of <see cref="ActionContext"/></param>
        /// <param name="pageName">The page name</param>
        /// <returns>Returns an instance of <see cref="RazorPageResult"/></returns>
        public RazorPageResult FindPage(ActionContext context, string pageName)
        {
            return _engine.FindPage(context, pageName);
        }

        /// <summary>
        /// Find specified view.
        /// </summary>
        /// <param name="context">An instance of <see cref="ActionContext"/>.</param>
        /// <param name="viewName">Specified view name</param>
        /// <param name="isMainPage">Is main page or not</param>
        /// <returns>Returns an instance of <see cref="ViewEngineResult"/></returns>
        public ViewEngineResult FindView(ActionContext context, string viewName, bool isMainPage)
        {
            // The standard lookup goes first, so a view found in the usual locations always wins
            // over an add-on folder.
            var defaultResult = _engine.FindView(context, viewName, isMainPage);

            if (defaultResult.Success)
            {
                return defaultResult;
            }

            // The Modules and Solutions routes set the area; a missing area gives null, which falls
            // to the default branch and reuses the view name unchanged as the path.
            var route = context.RouteData.Values["area"]?.ToString().ToUpperInvariant();

            var path = route switch
            {
                "MODULES" => GetPathToViewForModules(context, viewName),
                "SOLUTIONS" => GetPathToViewForSolutions(context, viewName),
                _ => viewName,
            };

            // An empty executing path makes the "~/..." path resolve from the application root
            // rather than relative to a calling view.
            return _engine.GetView(string.Empty, path, isMainPage);
        }

        /// <summary>
        /// Gets the custom view response for Modules path.
        /// </summary>
        /// <param name="controllerContext">An instance of <see cref="ActionContext"/></param>
        /// <param name="viewName">Name of the view</param>
        /// <returns>Returns path to Module view</returns>
        private static string GetPathToViewForModules(ActionContext controllerContext, string viewName)
        {
            // A route without a module value gives an empty segment in the path, such as
            // "~/Modules//Views/Index.cshtml", and that lookup then fails.
            var module = (string)controllerContext.RouteData.Values["module"];
            // For module "Foo" and view "Index" this gives "~/Modules/Foo/Views/Index.cshtml".
            const string pathFormat = "~/Modules/{0}/Views/{1}.cshtml";
            var path = string.Format(CultureInfo.InvariantCulture, pathFormat, module, viewName);

            return path;
        }

        /// <summary>
        /// Gets the custom view response for Solutions path.
        /// </summary>
        /// <param name="controllerContext">An instance of <see cref="ActionContext"/></param>
        /// <param name="viewName">Name of the view</param>
        /// <returns>Returns path to Solution view</returns>
        private static string GetPathToViewForSolutions(ActionContext controllerContext, string viewName)
        {
            var solutionName = (string)controllerContext.RouteData.Values["solution"];
            // For solution "Foo" and view "Index" this gives "~/Solutions/Foo/Views/Index.cshtml".
            const string pathFormat = "~/Solutions/{0}/Views/{1}.cshtml";
            var path = string.Format(CultureInfo.InvariantCulture, pathFormat, solutionName, viewName);

            return path;
        }

        /// <summary>
        /// Get absolute path
        /// </summary>
        /// <param name="executingFilePath">Executing file path</param>
        /// <param name="pagePath">Page path</param>
        /// <returns>Absolute path</returns>
        public string GetAbsolutePath(string executingFilePath, string pagePath)
        {
            return _engine.GetAbsolutePath(executingFilePath, pagePath);
        }

        /// <summary>
        /// Gets page
        /// </summary>
        /// <param name="executingFilePath">The executing file path</param>
        /// <param name="pagePath">The page path</param>
        /// <returns>Returns an instance of <see cref="RazorPageResult"/></returns>
        public RazorPageResult GetPage(string executingFilePath, string pagePath)
        {
            return _engine.GetPage(executingFilePath, pagePath);
        }

        /// <summary>
        /// Get view
        /// </summary>
        /// <param name="executingFilePath">The executing file path</param>
        /// <param name="viewPath">The view path</param>
        /// <param name="isMainPage">If it's not nested page</param>
        /// <returns>Returns an instance of <see cref="ViewEngineResult"/> type</returns>
        public ViewEngineResult GetView(string executingFilePath, string viewPath, bool isMainPage)
        {
            return _engine.GetView(executingFilePath, viewPath, isMainPage);
        }
    }
}
