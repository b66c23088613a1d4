/*
 * Turns a configurator scope into a lazy sequence of clause sources: one per variable, one per
 * rule, and extra sources for terms the missing-terms hunter finds in rule definitions. Missing
 * terms are deduplicated in a set that is cached on the scope under a fixed key. Later
 * enumerations therefore skip hunting and emit the cached terms.
 */
using System.Collections.Generic;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class ScopeToClauseSourcesConverter
    {
        /// <summary>
        /// Key for the scope item holding the missing-term HashSet built by GetClauseSources.
        /// </summary>
        internal const string ScopeMissingTermCacheKey2Scope = "ScopeMissingTermCacheKey2Scope";
        private readonly MissingTermsHunter _missingTermsHunter;
        private readonly bool _supportExtendedTermForms;
        internal Scope Scope { get; }

        internal ScopeToClauseSourcesConverter(Scope scope, SatBooleanVariableContext context, bool supportExtendedTermForms)
        {
            Scope = scope;
            _supportExtendedTermForms = supportExtendedTermForms;
            // The hunter gets the same scope, context and flag and is created once, so every
            // enumeration of this converter shares it.
            _missingTermsHunter = new MissingTermsHunter(Scope, context, _supportExtendedTermForms);
        }

        internal IEnumerable<ClauseSource> GetClauseSources()
        {
            // Enumerations hunt for missing terms until one for the scope runs to the end; later
            // ones replay the cached set.
            bool doHuntMissingTerms = !Scope.TryGetItem(ScopeMissingTermCacheKey2Scope, out HashSet<ExpressionTerm> cachedScopeMissingTerms);
            if (doHuntMissingTerms)
            {
                cachedScopeMissingTerms = new HashSet<ExpressionTerm>();
                // The set is filled while enumerating and stored only once every rule has been
                // hunted, so a run stopped early leaves no cache behind.
            }

            foreach (var variable in Scope.VariableList)
            {
                yield return new VariableClauseSource(variable, _supportExtendedTermForms);
            }

            foreach (var scopeRule in Scope.RuleList)
            {
                yield return new ScopeRuleClauseSource(scopeRule, _supportExtendedTermForms);

                if (doHuntMissingTerms)
                {
                    foreach (MissingTermClauseSource clauseSource in _missingTermsHunter.GetMissingTermsClauseSources(scopeRule.Definition))
                    {
                        // Add returns false for a term already yielded for an earlier rule, so
                        // each missing term is emitted at most once per hunting run.
                        if (!cachedScopeMissingTerms.Add(clauseSource.Term))
                        {
                            continue;
                        }

                        yield return clauseSource;
                    }
                }
            }

            // Output order differs between runs: a hunting run places missing terms right after
            // the rule that produced them, while a cached run emits them all after the last rule.
            if (!doHuntMissingTerms)
            {
                foreach (var term in cachedScopeMissingTerms)
                {
                    yield return new MissingTermClauseSource(term, _supportExtendedTermForms);
                }
            }
            else
            {
                Scope.AddOrUpdateItem(ScopeMissingTermCacheKey2Scope, cachedScopeMissingTerms);
            }
        }
    }
}
