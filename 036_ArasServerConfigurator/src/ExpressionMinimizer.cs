/*
 * Turns a logical expression into an equivalent disjunction of conjunctions in the manner of
 * Quine–McCluskey. The expression's solver enumerates combinations, and each one becomes a row of
 * "1"/"0" flags, one per distinct term. Rows are bucketed by how many "1"s they hold, then merged
 * pass after pass into terms with "-" positions until a pass changes nothing. A cover is then
 * chosen: first the implicants that alone cover some row, then greedily the one covering the most
 * remaining rows. The chosen patterns are rebuilt as terms, negations and conjunctions. Every
 * helper passes tables of string lists whose column order is fixed by the distinct-term list built
 * first.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator;

/// <summary>
/// Keeps only the expression given at construction; each call to GetMinimizedExpression recomputes
/// everything from it and shares no state between calls.
/// </summary>
internal class ExpressionMinimizer
{
    public ExpressionBase Expression { get; }

    /// <summary>
    /// Rejects a null expression up front, so later steps can dereference Expression without
    /// checks.
    /// </summary>
    internal ExpressionMinimizer(ExpressionBase expression)
    {
        Expression = expression ?? throw new ArgumentNullException(nameof(expression));
    }

    internal ExpressionLogical GetMinimizedExpression()
    {
        // Column order of every truth row follows this list. A lone term yields one column. Any
        // other expression is cast to ExpressionLogical, so a value that is neither makes the cast
        // give null and the InnerTerms access throws NullReferenceException. Distinct relies on
        // the terms' own equality.
        var uniqueTerms = Expression.ExpressionType == ExpressionType.Term
            ? [Expression as ExpressionTerm]
            : (Expression as ExpressionLogical)!.InnerTerms.Distinct().ToList();
        var truthTable = GetTruthTable(uniqueTerms);
        var mintermsTable = GroupMintermsByTrueValue(truthTable);
        var combinedTable = GetCombinedTable(mintermsTable);
        // Implicant indexes used by the cover step and by the final builder both point into this
        // one flattened list, so the two calls must receive the same instance and order.
        var simpleImplicants = combinedTable.SelectMany(group => group.Value).ToList();
        var indexesForMinimization = GetImplicantsIndexesForMinimizedExpression(mintermsTable, simpleImplicants);
        var result = GetExpressionFromImplicants(uniqueTerms, simpleImplicants, indexesForMinimization);

        return result;
    }

    private List<List<string>> GetTruthTable(List<ExpressionTerm> uniqueTerms)
    {
        var result = new List<List<string>>();
        // The solver is disposed when the block ends, after all combinations have been read.
        using (IExpressionSolver solver = ExpressionSolver.CreateSolver())
        {
            solver.Init(Expression);

            foreach (var combination in solver.FindAllCombinations(null))
            {
                var combinationTerms = combination.ToList();
                // A column is "1" when the combination contains that term, using the terms'
                // equality. For terms [A, B, C] and a combination {A, C}, the row is
                // ["1","0","1"].
                var truthColumn = uniqueTerms.Select((term) => combinationTerms.Contains(term) ? "1" : "0").ToList();
                result.Add(truthColumn);
            }
        }

        return result;
    }

    private static Dictionary<string, List<List<string>>> GroupMintermsByTrueValue(List<List<string>> truthTable)
    {
        var result = new Dictionary<string, List<List<string>>>();
        foreach (var minterm in truthTable)
        {
            // The key is the count of "1"s as an invariant-culture string, so ["1","0","1"] lands
            // under "2"; later steps treat these keys as weights and compare them as strings.
            string weightGroup = minterm.Count(minTerm => minTerm == "1").ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!result.ContainsKey(weightGroup))
            {
                result.Add(weightGroup, new List<List<string>>());
            }

            result[weightGroup].Add(minterm);
        }

        return result;
    }

    private static Dictionary<string, List<List<string>>> GetCombinedTable(
        Dictionary<string, List<List<string>>> mintermsTable)
    {
        var tableStack = new Stack<Dictionary<string, List<List<string>>>>();
        // The dictionary is rebuilt after sorting by key, so later ElementAt lookups walk the
        // groups in that sorted order.
        var initialTable = mintermsTable
            .OrderBy(minterm => minterm.Key)
            .ToDictionary(
                (kvp) => kvp.Key,
                (kvp) => kvp.Value);
        tableStack.Push(initialTable);
        // This empty placeholder is always replaced, because the stack holds the initial table
        // when the loop starts.
        var currentTable = new Dictionary<string, List<List<string>>>();
        while (tableStack.Count > 0)
        {
            // The stack never holds more than one table: each pass pushes at most one, so it acts
            // as a loop that carries the next pass's input.
            currentTable = tableStack.Pop();

            var intermediateTable = new Dictionary<string, List<List<string>>>();
            // Merges one group's result into the pass output under that group's key. A group that
            // produced nothing adds no key, which can shrink the table.
            void AppendCombinationResult(int groupIndex, Func<Dictionary<string, List<List<string>>>, int, Dictionary<string, List<List<string>>>> CombineLevels)
            {
                var combineInTableMinterms = CombineLevels(currentTable, groupIndex);
                foreach (var minterm in combineInTableMinterms)
                {
                    if (!intermediateTable.ContainsKey(minterm.Key))
                    {
                        intermediateTable.Add(minterm.Key, new List<List<string>>());
                    }

                    intermediateTable[minterm.Key].AddRange(minterm.Value);
                }
            }

            // Every group except the last is compared against all groups after it, not only the
            // adjacent one.
            for (int groupIndex = 0; groupIndex < currentTable.Count - 1; groupIndex++)
            {
                AppendCombinationResult(groupIndex, CombineMintermsLevels);
            }

            // The guard covers an empty truth table; without it, CombineLastLevel would receive
            // index -1 and ElementAt would throw. An empty table then compares equal to its empty
            // result and ends the loop.
            if (currentTable.Count > 0)
            {
                AppendCombinationResult(currentTable.Count - 1, CombineLastLevel);
            }

            // A pass that reproduces its input exactly ends the loop. Otherwise its output becomes
            // the next pass's input.
            bool isAllMintermsTableCombined = IsAllTermsCombined(currentTable, intermediateTable);
            if (!isAllMintermsTableCombined)
            {
                tableStack.Push(intermediateTable);
            }
        }

        // This is the last table popped, the one whose pass produced an identical table.
        return currentTable;
    }

    private static bool IsAllTermsCombined(Dictionary<string, List<List<string>>> currentTable, Dictionary<string, List<List<string>>> intermediateTable)
    {
        // Tables differing in group count, keys, group sizes or any term are treated as still
        // changing; keys and terms are paired by enumeration position.
        if (currentTable.Count != intermediateTable.Count)
        {
            return false;
        }

        for (int i = 0; i < currentTable.Count; i++)
        {
            var currentRow = currentTable.ElementAt(i);
            var intermediateRow = intermediateTable.ElementAt(i);
            if (currentRow.Key != intermediateRow.Key || currentRow.Value.Count != intermediateRow.Value.Count)
            {
                return false;
            }

            for (int j = 0; j < currentRow.Value.Count; j++)
            {
                var minterm = currentRow.Value.ElementAt(j);
                var intermediateTableMinterm = intermediateRow.Value.ElementAt(j);
                // Values are compared position by position, so "1-0" against "10-" counts as a
                // change.
                if (!minterm.SequenceEqual(intermediateTableMinterm))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the merged terms for one group under that group's key, or an empty dictionary when
    /// the group produced nothing.
    /// </summary>
    private static Dictionary<string, List<List<string>>> CombineMintermsLevels(Dictionary<string, List<List<string>>> groupedMintermsTable, int groupedMintermRowIndex)
    {
        var row = groupedMintermsTable.ElementAt(groupedMintermRowIndex);
        var minterms = row.Value;
        var minWeight = row.Key;
        var result = new Dictionary<string, List<List<string>>>() { { minWeight, new List<List<string>>() } };
        // Finds the group's own position by key and starts scanning just after it, so only later
        // groups are compared.
        int weightMintermIndex = 0;
        for (; weightMintermIndex < groupedMintermsTable.Count; weightMintermIndex++)
        {
            if (groupedMintermsTable.ElementAt(weightMintermIndex).Key == minWeight)
            {
                weightMintermIndex++;
                break;
            }
        }

        int windowCount = groupedMintermsTable.Count;
        foreach (var minterm in minterms)
        {
            var needToAppend = false;
            int windowStart = weightMintermIndex;
            // Terms can merge only when their "-" positions are identical, as in Quine–McCluskey.
            var thisSupportedIndexes = GetDoesNotMatterPositionsTermPositions(minterm);
            for (int groupIndex = windowStart; groupIndex < windowCount; groupIndex++)
            {
                var currentWindowGroupMinterms = groupedMintermsTable.ElementAt(groupIndex).Value;
                foreach (var compareMinterm in currentWindowGroupMinterms)
                {
                    var compareSupportedIndexes = GetDoesNotMatterPositionsTermPositions(compareMinterm);
                    var equalSupportedIndexes = thisSupportedIndexes.SequenceEqual(compareSupportedIndexes);
                    if (equalSupportedIndexes)
                    {
                        var dontMatterPositionsCount = 0;
                        var minTermWithSupportedIndexes = new List<string>();
                        // Builds the merged term while counting differing positions, and stops
                        // early once a second difference appears. For example, "010" with "110"
                        // gives "-10" with one difference. "010" with "101" stops after the second
                        // difference and is discarded.
                        for (int i = 0; i < compareMinterm.Count; i++)
                        {
                            var curCompareTermValue = compareMinterm.ElementAt(i);
                            if (curCompareTermValue != minterm.ElementAt(i))
                            {
                                dontMatterPositionsCount++;
                                minTermWithSupportedIndexes.Add("-");
                            }
                            else
                            {
                                minTermWithSupportedIndexes.Add(curCompareTermValue);
                            }

                            if (dontMatterPositionsCount > 1)
                            {
                                break;
                            }
                        }

                        // The merged term stays under the lower group's key, not under a new
                        // weight key.
                        if (dontMatterPositionsCount == 1)
                        {
                            result[minWeight].Add(minTermWithSupportedIndexes);
                            needToAppend = true;
                        }
                    }
                }
            }

            // A term that merged with nothing is carried over unchanged, as long as there are
            // later groups to compare against.
            if (!needToAppend && weightMintermIndex < windowCount)
            {
                result[minWeight].Add(minterm);
            }
        }

        return result[minWeight].Count > 0
            ? result
            : new Dictionary<string, List<List<string>>>();
    }

    /// <summary>
    /// Handles the last group only. Its terms are compared backwards against all earlier groups,
    /// and a term that differs from one of them in exactly one position is dropped, because that
    /// pair already produced a merged term from the earlier group's side.
    /// </summary>
    private static Dictionary<string, List<List<string>>> CombineLastLevel(Dictionary<string, List<List<string>>> groupedMintermsTable, int groupedMintermRowIndex)
    {
        var row = groupedMintermsTable.ElementAt(groupedMintermRowIndex);
        var minterms = row.Value;
        var minWeight = row.Key;
        var result = new Dictionary<string, List<List<string>>>() { { minWeight, new List<List<string>>() } };
        foreach (var minterm in minterms)
        {
            var needToAppend = false;
            var thisSupportedIndexes = GetDoesNotMatterPositionsTermPositions(minterm);
            // With a single group this loop never runs, so all its terms are kept unchanged; this
            // lets a one-group table reach a fixed point.
            for (int windowStart = 0; windowStart < groupedMintermsTable.Count - 1; windowStart++)
            {
                var currentWindowGroup = groupedMintermsTable.ElementAt(windowStart);
                foreach (var compareMinterm in currentWindowGroup.Value)
                {
                    var compareSupportedIndexes = GetDoesNotMatterPositionsTermPositions(compareMinterm);
                    var equalSupportedIndexes = thisSupportedIndexes.SequenceEqual(compareSupportedIndexes);
                    if (equalSupportedIndexes)
                    {
                        var dontMatterPositionsCount = 0;
                        for (int i = 0; i < compareMinterm.Count; i++)
                        {
                            if (compareMinterm.ElementAt(i) != minterm.ElementAt(i))
                            {
                                dontMatterPositionsCount++;
                                if (dontMatterPositionsCount > 1)
                                {
                                    break;
                                }
                            }
                        }

                        if (dontMatterPositionsCount == 1)
                        {
                            needToAppend = true;
                            break;
                        }
                    }
                }

                if (needToAppend)
                {
                    break;
                }
            }

            // Only terms that matched no earlier term survive from the last group.
            if (!needToAppend)
            {
                result[minWeight].Add(minterm);
            }
        }

        return result[minWeight].Count > 0
            ? result
            : new Dictionary<string, List<List<string>>>();
    }

    /// <summary>
    /// Lists the positions holding "-". For example, "1-0-" gives [1, 3]. Two terms merge only when
    /// these lists match element by element.
    /// </summary>
    private static List<int> GetDoesNotMatterPositionsTermPositions(List<string> minterm)
    {
        var result = new List<int>();
        for (int i = 0; i < minterm.Count; i++)
        {
            if (minterm.ElementAt(i) == "-")
            {
                result.Add(i);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns indexes into simpleImplicants: the core implicants first, then the greedily chosen
    /// ones.
    /// </summary>
    private static List<int> GetImplicantsIndexesForMinimizedExpression(Dictionary<string, List<List<string>>> groupedMintermsTable, List<List<string>> simpleImplicants)
    {
        // The original truth rows act as the columns to cover, numbered by their position in this
        // flattened list.
        var mintermHeader = groupedMintermsTable.SelectMany(group => group.Value).ToList();
        var headerTermsIndexes = Enumerable.Range(0, mintermHeader.Count).ToList();
        var absorptions = GetAllAbsorptions(simpleImplicants, mintermHeader, headerTermsIndexes);
        var coreImplicants = GetCoreImplicants(absorptions);
        var result = new List<int>(coreImplicants.Keys);
        // Rows not yet covered by any core implicant. Core implicants cannot be picked again
        // later, since none of their rows remain here.
        var notAbsorbed = headerTermsIndexes.Except(coreImplicants.Values.SelectMany((headerTermIndex) => headerTermIndex).Distinct()).ToList();

        result.AddRange(GetNotCoreImplicants(notAbsorbed, absorptions));
        return result;
    }

    /// <summary>
    /// Maps each implicant index to the row indexes it covers. An implicant with no covered rows
    /// still gets an empty list.
    /// </summary>
    private static Dictionary<int, List<int>> GetAllAbsorptions(
        List<List<string>> simpleImplicants,
        List<List<string>> implicantsHeader,
        List<int> headerTermIndexes)
    {
        var result = new Dictionary<int, List<int>>();
        for (int simpleImplicantIndex = 0; simpleImplicantIndex < simpleImplicants.Count; simpleImplicantIndex++)
        {

            var simpleImplicant = simpleImplicants.ElementAt(simpleImplicantIndex);
            result.Add(simpleImplicantIndex, new List<int>());
            foreach (var headerTermIndex in headerTermIndexes)
            {
                var isAbsorb = true;
                var headerTerm = implicantsHeader.ElementAt(headerTermIndex);
                for (int i = 0; i < simpleImplicant.Count; i++)
                {
                    var simpleVariableAmount = simpleImplicant.ElementAt(i);
                    var headerVariableAmount = headerTerm.ElementAt(i);
                    // A "-" matches anything and every other position must match exactly. For
                    // example, "-10" covers "010" and "110" but not "011".
                    if (simpleVariableAmount != "-" && simpleVariableAmount != headerVariableAmount)
                    {
                        isAbsorb = false;
                        break;
                    }
                }

                if (isAbsorb)
                {
                    result[simpleImplicantIndex].Add(headerTermIndex);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// An implicant is core when at least one row it covers appears in no other implicant's list.
    /// Identical duplicate implicants therefore never qualify, since each covers the other's rows.
    /// </summary>
    private static Dictionary<int, List<int>> GetCoreImplicants(Dictionary<int, List<int>> absorptions)
    {
        var result = new Dictionary<int, List<int>>();
        foreach (var absorption in absorptions)
        {
            foreach (var termIndex in absorption.Value)
            {
                var otherAbsrorptions = absorptions.Where((absorptionForCheck) => absorptionForCheck.Key != absorption.Key);
                var isOtherAbsorptionsContainsHeaderTerm = otherAbsrorptions.Any((absorptionForCheck) => absorptionForCheck.Value.Any(headerTermIndex => headerTermIndex == termIndex));
                if (!isOtherAbsorptionsContainsHeaderTerm)
                {
                    // The break stops further checks on this implicant, which also keeps its key
                    // from being added twice.
                    result.Add(absorption.Key, absorption.Value);
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Greedy cover: each round takes the implicant that covers the most remaining rows, then
    /// recurses on the rest. It also removes items from the notAbsorbed list passed in.
    /// </summary>
    private static List<int> GetNotCoreImplicants(List<int> notAbsorbed, Dictionary<int, List<int>> absorptions)
    {
        var result = new List<int>();
        if (notAbsorbed.Count > 0)
        {
            var minimalAbsorption = -1;
            var minimalAbsorptionKey = -1;
            foreach (var absorption in absorptions)
            {
                var intersect = absorption.Value.Intersect(notAbsorbed).ToList();
                if (intersect.Count != 0)
                {
                    // The strict comparison keeps the first implicant found among equals. For rows
                    // [2, 5, 7], with A covering [2, 5] and B covering [7], the first round picks
                    // A and the next picks B.
                    if (minimalAbsorption < intersect.Count)
                    {
                        minimalAbsorptionKey = absorption.Key;
                        minimalAbsorption = intersect.Count;
                    }
                }
            }

            // If no implicant covers any remaining row, recursion stops and those rows stay
            // uncovered.
            if (minimalAbsorptionKey != -1)
            {
                result.Add(minimalAbsorptionKey);
                // When the pick covers every remaining row, no further round is needed.
                if (minimalAbsorption != notAbsorbed.Count)
                {
                    bool RemovePredicament(int toRemove) => absorptions[minimalAbsorptionKey].Contains(toRemove);
                    notAbsorbed.RemoveAll(RemovePredicament);
                    result.AddRange(GetNotCoreImplicants(notAbsorbed, absorptions));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Each selected pattern becomes a conjunction: "1" adds the term, "0" adds its negation, and
    /// "-" adds nothing. With terms [A, B, C], "1-0" gives A AND NOT C. If no indexes are selected,
    /// the disjunction is empty.
    /// </summary>
    private static ExpressionLogical GetExpressionFromImplicants(List<ExpressionTerm> uniqueTerms, List<List<string>> simpleImplicants, List<int> indexesForMinimization)
    {
        var result = new ExpressionLogical(ExpressionType.Disjunction);
        var innerTermsCount = uniqueTerms.Count;
        foreach (int indexRow in indexesForMinimization)
        {
            var negativeExpression = new ExpressionLogical(ExpressionType.Conjunction);
            var simpleImplicant = simpleImplicants.ElementAt(indexRow);
            for (int i = 0; i < innerTermsCount; i++)
            {
                var currentElement = simpleImplicant.ElementAt(i);
                switch (currentElement)
                {
                    case "1":
                        negativeExpression.InnerExpressions.Add(uniqueTerms.ElementAt(i));
                        break;
                    case "0":
                        var notLogical = new ExpressionLogical(ExpressionType.Negation);
                        notLogical.InnerExpressions.Add(uniqueTerms.ElementAt(i));
                        negativeExpression.InnerExpressions.Add(notLogical);
                        break;
                }
            }

            // A pattern made only of "-" adds an empty conjunction.
            result.InnerExpressions.Add(negativeExpression);
        }

        return result;
    }
}
