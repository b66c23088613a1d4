using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl
{
    /// <summary>
    /// Provides functionality that controls the regeneration of secured functions.
    /// </summary>
    internal class ItemTypePermissionController : IItemTypePermissionController
    {
        private readonly IDatabase _db;

        private readonly ISqlFunctionHelper _sqlFunctionHelper;

        private readonly IItemTypePermissionFactory _itemTypePermissionFactory;

        private readonly IIsAllDependsOnExistQuery _isAllDependsOnExistQuery;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemTypePermissionController"/> class.
        /// </summary>
        /// <param name="itemTypePermissionFactory">An instance of <see cref="IItemTypePermissionFactory"/> used to create permissions of ItemTypes.</param>
        /// <param name="db">An instance of <see cref="IDatabase"/> to query ItemType through SQL.</param>
        /// <param name="sqlFunctionHelper">An instance of <see cref="ISqlFunctionHelper"/> to execute certain SQL queries.</param>
        public ItemTypePermissionController(
            IItemTypePermissionFactory itemTypePermissionFactory,
            IDatabase db,
            ISqlFunctionHelper sqlFunctionHelper,
            IIsAllDependsOnExistQuery isAllDependsOnExistQuery)
        {
            _itemTypePermissionFactory = itemTypePermissionFactory;
            _db = db;
            _sqlFunctionHelper = sqlFunctionHelper;
            _isAllDependsOnExistQuery = isAllDependsOnExistQuery;
        }

        public void RegenerateSecuredFunction(IItemTypePermission permission, RegenerationStrategy strategy, RegenerationMode mode)
        {
            // Wraps the single permission so the shared path runs; with TryAll its dependents are
            // still regenerated.
            RegenerateSecuredFunctions(new [] { permission }, strategy, mode);
        }

        public void RegenerateSecuredFunction(string itemTypeId, RegenerationStrategy strategy, RegenerationMode mode)
        {
            // GetPermissionById returns null when the id is not in the item type cache, and that
            // null is passed on as the start permission.
            var itemTypePermission = _itemTypePermissionFactory.GetPermissionById(itemTypeId);
            var permissions = new [] { itemTypePermission };
            RegenerateSecuredFunctions(permissions, strategy, mode);
        }

        public void RegenerateSecuredFunctions(IReadOnlyCollection<IItemTypePermission> securedFunctions)
        {
            // Default path: regenerate dependents too and only touch functions whose statement
            // differs from the database.
            RegenerateSecuredFunctions(securedFunctions, RegenerationStrategy.All, RegenerationMode.Optimized);
        }

        /// <summary>
        /// Regenerate secured functions in accordance with the specified strategy and mode.
        /// </summary>
        /// <param name="startItemTypePermissions">An instance of <see cref="IEnumerable{IItemTypePermission}"/> that indicates the initial set of permissions.</param>
        /// <param name="strategy">The regeneration strategy.</param>
        /// <param name="mode">The regeneration mode.</param>
        public void RegenerateSecuredFunctions(
            IEnumerable<IItemTypePermission> startItemTypePermissions,
            RegenerationStrategy strategy,
            RegenerationMode mode)
        {
            // Stays null unless the strategy is TryAll; only the TryAll branch of the worker reads
            // it.
            var allPermissions = default(IEnumerable<IItemTypePermission>);
            // Stays empty outside Compare mode, since only Compare reads or updates it.
            var securedStatementMap = new Dictionary<string, string>();
            // Shared across every start permission, so a function still waiting on its
            // dependencies in one walk is seen by the next walk.
            var temporarySecuredFunctions = new HashSet<string>();

            // For the TryAll strategy, you will need to receive the entire list of permissions,
            // since in this case, a search for dependent permissions is going to be carried out.
            if (strategy == RegenerationStrategy.All)
            {
                allPermissions = _itemTypePermissionFactory.GetAllPermissions();
            }

            // For the Compare mode you need to receive the map of hte existing secured functions,
            // since in this case, the comparison of the secured functions will happen.
            if (mode == RegenerationMode.Optimized)
            {
                securedStatementMap = _sqlFunctionHelper.GetFunctionStatementMap("secured");
            }

            // In any case, the map of existing innovator functions is needed,
            // since in both cases you need to call the handler method.
            var innovatorStatementMap = _sqlFunctionHelper.GetFunctionStatementMap("innovator");

            // Iterate through each permission from start list
            foreach (var itemTypePermission in startItemTypePermissions)
            {
                // Each start permission gets its own breadth-first walk, so a type reached from
                // two starts can be regenerated once per start.
                RegenerateSecuredFunction(
                    itemTypePermission,
                    strategy,
                    mode,
                    temporarySecuredFunctions,
                    securedStatementMap,
                    innovatorStatementMap,
                    allPermissions);
            }
        }

        private bool IsAllDependsOnExist(IItemTypePermission permission)
        {
            // No dependencies means nothing can be missing, so the query is skipped.
            if (!permission.DependsOn.Any())
            {
                return true;
            }

            return _isAllDependsOnExistQuery.Ask(permission);
        }

        /// <summary>
        /// Regenerate a secured function and all of its descendants in accordance with the specified strategy and mode.
        /// </summary>
        /// <param name="startItemTypePermission">An instance of <see cref="IItemTypePermission"/> that represents the initial permission.</param>
        /// <param name="strategy">The regeneration strategy.</param>
        /// <param name="mode">The regeneration mode.</param>
        /// <param name="securedStatementMap">The map of the create statements of secured functions whose key is a secured function name, and whose value is a statement.</param>
        /// <param name="permissions">Permissions detailed for each ItemType.</param>
        private void RegenerateSecuredFunction(
            IItemTypePermission startItemTypePermission,
            RegenerationStrategy strategy,
            RegenerationMode mode,
            HashSet<string> temporarySecuredFunctions,
            IDictionary<string, string> securedStatementMap,
            IDictionary<string, string> innovatorStatementMap,
            IEnumerable<IItemTypePermission> permissions)
        {
            // The visitedTypeNames variable is used to detect circular references. When regenerating secured functions
            // through the TryAll strategy, it may happen that there are two different ItemTypes - A and B that have identical polymorphic properties
            // or content properties, for example, which will result in circular references. Because of this infinite
            // loop, a visitedTypeNames variable is needed that keeps track of all ItemTypes that have already
            // been regenerated and does not regenerate their permissions.
            var visitedTypeNames = new HashSet<string>();
            // Breadth-first order: a type is regenerated before the types that depend on it are
            // enqueued.
            var queue = new Queue<IItemTypePermission>();

            queue.Enqueue(startItemTypePermission);

            while (queue.Count > 0)
            {
                var currentPermission = queue.Dequeue();
                // HashSet.Add returns false for a name already seen in this walk.
                var isItemTypeVisited = !visitedTypeNames.Add(currentPermission.Name);
                var isCalculated = temporarySecuredFunctions.Contains(currentPermission.Name);

                // A repeat visit is skipped unless the type is still marked as temporary; a
                // temporary one is built again so it can get its full body once dependencies
                // exist.
                if (isItemTypeVisited && !isCalculated)
                {
                    continue;
                }

                var isAllDependsOnExist = IsAllDependsOnExist(currentPermission);
                // When a dependency is missing the permission builds a reduced function, which is
                // marked temporary below.
                var securedFunction = currentPermission.GetSecuredFunction(isAllDependsOnExist);
                var statement = GetCreateSecuredFunctionStatement(securedFunction);
                // True means this function was built without all its dependencies and must be
                // regenerated again later.
                var needExecute = !isAllDependsOnExist;
                var isNeedToBeApplied = true;
                var isExist = false;

                if (mode == RegenerationMode.Optimized)
                {
                    // Keyed by InstanceData, the function name, not by the item type name; a
                    // missing key leaves existingStatement null.
                    securedStatementMap.TryGetValue(currentPermission.InstanceData, out string existingStatement);
                    isExist = !string.IsNullOrEmpty(existingStatement);
                    // Ordinal text comparison: any difference in the generated SQL, even
                    // whitespace, forces a reapply.
                    isNeedToBeApplied = !string.Equals(existingStatement, statement, StringComparison.Ordinal);
                }

                if (isNeedToBeApplied)
                {
                    // Marked first so a dependent enqueued below can find this type in the set.
                    temporarySecuredFunctions.Add(currentPermission.Name);

                    if (mode == RegenerationMode.Optimized)
                    {
                        // A function that already exists is altered, not created, since CREATE
                        // fails on an existing name.
                        var actualStatement = isExist
                            ? GetAlterSecuredFunctionStatement(securedFunction)
                            : statement;
                        ApplySecuredFunction(actualStatement, currentPermission.InstanceData);
                    }
                    else
                    {
                        // Outside Compare mode the function is always dropped and created again;
                        // the drop is skipped when the function does not exist.
                        DropSecuredFunction(currentPermission.InstanceData, false);
                        ApplySecuredFunction(statement, currentPermission.InstanceData);
                    }

                    if (mode == RegenerationMode.Optimized)
                    {
                        // Keeps the map in step, so a later visit with the same statement counts
                        // as up to date.
                        securedStatementMap[currentPermission.InstanceData] = statement;
                    }

                    if (strategy == RegenerationStrategy.All)
                    {
                        // Take only those ItemTypes that depend on the currentPermission
                        var dependentPermissions
                            = permissions.Where(p => p.DependsOn.Contains(currentPermission.Name));

                        // Enqueue their permissions to regenerate their secured functions
                        foreach (var dependentPermission in dependentPermissions)
                        {
                            queue.Enqueue(dependentPermission);
                        }
                    }
                    // Only a complete function leaves the temporary set; a reduced one stays so a
                    // later visit rebuilds it.
                    if (!needExecute)
                    {
                        temporarySecuredFunctions.Remove(currentPermission.Name);
                    }
                }

                // Runs for every dequeued permission, even when nothing was applied, and receives
                // the map of innovator functions.
                currentPermission.OnAfterRegenerateSecuredFunction?.Invoke(innovatorStatementMap);
            }
        }

        public void CreateSecuredFunction(IItemTypePermission permission)
        {
            var isAllDependsOnExist = IsAllDependsOnExist(permission);
            var statement = GetCreateSecuredFunctionStatement(permission.GetSecuredFunction(isAllDependsOnExist));

            // Always CREATE: fails if a function with this name already exists.
            _db.InnDatabase.ExecuteSQL(statement);
        }

        public void CreateSecuredFunction(string securedFunctionName, string securedFunctionBody)
        {
            var statement = GetCreateSecuredFunctionStatement(new SecuredFunction(securedFunctionName, securedFunctionBody));

            _db.InnDatabase.ExecuteSQL(statement);
        }

        private static string GetCreateSecuredFunctionStatement(SecuredFunction securedFunction)
        {
            // Invariant culture keeps the statement text the same on every server culture, which
            // matters for the ordinal comparison.
            return string.Format(CultureInfo.InvariantCulture, "CREATE {0}", securedFunction.ToSql());
        }

        private static string GetAlterSecuredFunctionStatement(SecuredFunction securedFunction)
        {
            return string.Format(CultureInfo.InvariantCulture, "ALTER {0}", securedFunction.ToSql());
        }

        private void ApplySecuredFunction(string securedFunction, string securedFunctionName)
        {
            _db.InnDatabase.ExecuteSQL(securedFunction);
            // Records the function as present so later dependency checks in the same run can see
            // it.
            _isAllDependsOnExistQuery.MarkAdded(securedFunctionName);
        }

        public void DropSecuredFunction(string securedFunctionName, bool throwExceptionIfNotExists)
        {
            // When throwExceptionIfNotExists is true the existence check is skipped and the drop
            // is run anyway.
            if (throwExceptionIfNotExists || _db.InnDatabase.SecuredFunctionExists(securedFunctionName))
            {
                _sqlFunctionHelper.DropSqlFunction("secured", securedFunctionName, false);
            }

            // Marked deleted even when nothing was dropped, so the dependency query never treats
            // it as present.
            _isAllDependsOnExistQuery.MarkDeleted(securedFunctionName);
        }
    }
}
