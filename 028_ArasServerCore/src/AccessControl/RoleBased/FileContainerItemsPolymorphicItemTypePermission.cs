/*
 * Regenerates the dependent SQL functions for the polymorphic FileContainerItems type as a nested
 * binary search over morph ids, replacing the inherited flat IF/ELSE IF chain. For each entry in
 * DependentFunctionInfos it drops the excluded morph ids and sorts the rest by Id.
 * BuildExpressionTree then keeps halving that list, emitting `IF @perm_type_id <= midId` branches
 * down to leaves of one or two ids. Each leaf calls GetSQLReturn to query the matching morph's
 * secured function for @item_id. The body is wrapped by the base template and passed to
 * RebuildSqlFunction, which recreates the function only when its text differs.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.IOM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.Server.Core.AccessControl.RoleBased
{
    internal class FileContainerItemsPolymorphicItemTypePermission : PolymorphicItemTypeWithRegenerateFunctionPermission
    {
        private readonly IDatabase _database;

        public override string Name { get; } = "FileContainerItems";

        public override string InstanceData { get; } = "FILECONTAINERITEMS";

        public override List<(string FunctionName, List<string> ExcludeItemTypeIds)> DependentFunctionInfos { get; } = new List<(string FunctionName, List<string> ExcludeItemTypeIds)>
        {
            ("GetFileContainerItem", new List<string>()),
            ("GetFileContainerItem_ExcludeRepresentationFile", new List<string> { "21121ADEF2C64B2AB86C94371122DEFD" }),
        };

        public override string ConditionProperty { get; } = "ID";

        internal FileContainerItemsPolymorphicItemTypePermission(
            ItemTypeInfo itemType,
            IDatabase database,
            ISqlFunctionHelper sqlFunctionHelper,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            IXProperties xProperties,
            ICachePermissions cachePermissions,
            IServerConnection serverConnection,
            IErrorLookup errorLookup)
            : base(itemType, database, sqlFunctionHelper, cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup)
        {
            _database = database;
        }

        protected override void RebuildDependentSQLFunctions(IDictionary<string, string> innovatorStatementMap)
        {
            foreach ((string functionName, List<string> exclutedItemTypeIds) in DependentFunctionInfos)
            {
                // The `<=` tests emitted by BuildExpressionTree rely on this Id order, which
                // differs from the InstanceData order the base property returns.
                var itemTypeIdsSortedByInstanceData = ItemTypesOfPolymorphicItems
                    .Where(it => !exclutedItemTypeIds.Contains(it.Id))
                    .OrderBy(it => it.Id)
                    .ToList();

                var leftBoundary = 0;                           // The left boundary of the group
                var rightBoundary = itemTypeIdsSortedByInstanceData.Count - 1;  // The right boundary of the group
                // The depth also sets the tab indentation of the emitted SQL, so the outermost IF
                // gets one tab inside the template's BEGIN.
                var currDepth = 1; //построение дерева expression c единицы, чтобы иметь возможность выполнять возврат если не нашли самый нижний уровень выражений
                var sb = new StringBuilder();

                // With every morph excluded or none present, nothing is emitted, and the check
                // below leaves any existing function in place.
                if (itemTypeIdsSortedByInstanceData.Count > 0)
                {
                    BuildExpressionTree(leftBoundary, rightBoundary, currDepth, itemTypeIdsSortedByInstanceData, sb);
                }

                if (sb.Length > 0)
                {
                    string functionFullName = functionName;
                    string sqlFunctionStatment = CreateRebuildSqlFunction(functionFullName, sb);
                    RebuildSqlFunction(functionFullName, sqlFunctionStatment, innovatorStatementMap);
                }
            }
        }

        private void BuildExpressionTree(int leftBoundary, int rightBoundary, int currDepth, List<ItemTypeOfPolymorphicItem> items, StringBuilder sb)
        {
            var offsetForTabSymbols = new string('\t', currDepth);

            // Reached for a one-item list or as the right half of a three-item range; its body is
            // indented one level deeper than the IF.
            if (leftBoundary == rightBoundary) // вставка в конце ветви  для условий if, когда у нас остается только одно условие в области рассмотрения
            {
                sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}IF @perm_type_id = '{_database.InnDatabase.QuoteValue(items[leftBoundary].Id)}'");
                GetSQLReturn(items[leftBoundary].InstanceData, currDepth + 1, sb);
                return;
            }

            //наша текущая группа состоит из {0,1} элементов, обрабатываем как IF а иначе ELSEIF ветку
            if (rightBoundary - leftBoundary == 1)
            {
                sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}IF @perm_type_id = '{_database.InnDatabase.QuoteValue(items[leftBoundary].Id)}'");
                GetSQLReturn(items[leftBoundary].InstanceData, currDepth, sb);

                sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}ELSE IF @perm_type_id = '{_database.InnDatabase.QuoteValue(items[rightBoundary].Id)}'");
                GetSQLReturn(items[rightBoundary].InstanceData, currDepth, sb);

                return;
            }

            // Example with five ids at indexes 0..4: middlePoint is 2, so the range 0..2 splits
            // again into the pair 0..1 and the single 2, and the right half is the pair 3..4.
            int middlePoint = (leftBoundary + rightBoundary) / 2;

            //вставка условия и тела в левую ветвь
            sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}IF @perm_type_id <= '{_database.InnDatabase.QuoteValue(items[middlePoint].Id)}'\r\n{offsetForTabSymbols}BEGIN");
            // The left half keeps middlePoint, so an id equal to items[middlePoint] passes the
            // `<=` test and lands in the branch that contains it.
            BuildExpressionTree(leftBoundary, middlePoint, currDepth + 1, items, sb);

            sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}END\r\n{offsetForTabSymbols}ELSE");
            sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}BEGIN");

            //вставка условия и тела в правую ветвь
            BuildExpressionTree(middlePoint + 1, rightBoundary, currDepth + 1, items, sb);
            sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}END");
        }

        private void GetSQLReturn(string itemTypeName, int currDepth, StringBuilder sb)
        {
            var offsetForTabSymbols = new string('\t', currDepth);
            var offsetForQuery = new string('\t', currDepth + 1);
            sb.AppendLine(CultureInfo.InvariantCulture, $"{offsetForTabSymbols}BEGIN\r\n{offsetForQuery}INSERT INTO @IDS\r\n{offsetForQuery}SELECT {ConditionProperty} FROM [secured].{_database.InnDatabase.QuoteName(itemTypeName)}(@perm_type, @identity_list, @identity_list_id, @cur_user_id, NULL, @env_attrs)\r\n{offsetForQuery}WHERE {ConditionProperty} = @item_id\r\n{offsetForTabSymbols}END");
        }
    }
}
