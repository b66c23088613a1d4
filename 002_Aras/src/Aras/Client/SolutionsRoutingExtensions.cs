using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Rewrite;

namespace Aras.Client
{
    /// <summary>
    /// Provides extension methods for the IApplicationBuilder.
    /// </summary>
    internal static class SolutionsRoutingExtensions
    {
        /// <summary>
        /// Adds rewriting rules for Solutions route
        /// </summary>
        /// <param name="builder">An instance of <see cref="IApplicationBuilder"/></param>
        public static IApplicationBuilder UseSolutionsRouting(this IApplicationBuilder builder)
        {
            // The dotted module folder name is mapped to the Solutions folder; for example
            // "modules/aras.innovator.solutions.Foo/x.js" becomes "/Solutions/Foo/x.js". Matching
            // is case-insensitive and processing stops after a match.
            var rewriterOptions = new RewriteOptions();
            // *Aras.Innovator.Solutions.<SolutionName>* everything within this directory should be aliased to the folder /Solutions/<SolutionName>
            rewriterOptions.AddRewrite("(?i:modules/aras\\.innovator\\.solutions\\.)([^/]+\\/.*)", "/Solutions/$1", true);
            
            return builder.UseRewriter(rewriterOptions);
        }
    }
}
