using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Rewrite;

namespace Aras.Client
{
	/// <summary>
	/// Provides extension methods for the IApplicationBuilder.
	/// </summary>
	internal static class RelationshipsGridRoutingExtensions
	{
		/// <summary>
		/// Adds rewriting rules for RelationshipsGrid route
		/// </summary>
		/// <param name="builder">An instance of <see cref="IApplicationBuilder"/></param>
		public static IApplicationBuilder UseRelationshipsGridRouting(this IApplicationBuilder builder)
		{
			// relationshipsGrid.html
			var rewriterOptions = new RewriteOptions()
				.AddRewrite("(?i:scripts/relationshipsGrid\\.html)", "scripts/relationshipsInfernoGrid.html", true);

			// The final argument stops further rules once this one matches, so the old grid page
			// is always served as the newer page.
			return builder.UseRewriter(rewriterOptions);
		}
	}
}
