/*
 * Decides whether a violation is suppressed by delegating to a suppression manager built from all
 * the content managers of a provider.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Decides whether a violation is suppressed by the loaded suppression rules.
    /// </summary>
    internal sealed class ItemSqlViolationSuppressor
    {
        private readonly SuppressionManager _suppressionManager;

        internal ItemSqlViolationSuppressor(SuppressionManager suppressionManager)
        {
            _suppressionManager = suppressionManager;
        }

        public IEnumerable<string> Errors
        {
            get { return _suppressionManager.Errors; }
        }

        public bool ShouldSuppressViolation(ViolationSuppressionContext context)
        {
            return _suppressionManager.IsSuppressedRule(context);
        }

        public static ItemSqlViolationSuppressor CreateSuppressor(SuppressionContentManagerProvider contentManagerProvider)
        {
            SuppressionManager suppressionManager =
                new SuppressionManager(contentManagerProvider.GetSuppressionManagers().ToList());
            // CreateSuppressor reads the managers into a list once and calls UpdateSuppressedRules
            // before returning; the constructor does not call it, so a suppressor built directly
            // uses the manager as it is passed in.
            suppressionManager.UpdateSuppressedRules();

            return new ItemSqlViolationSuppressor(suppressionManager);
        }
    }
}
