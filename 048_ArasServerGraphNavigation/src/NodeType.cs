/*
 * A graph part type for nodes. It passes the id, name, builder method ids, type properties,
 * compiler and method cache on to GraphPartType, and adds only an optional ItemTypeInfo. The
 * loader sets that from the node type's itemtype_id, or leaves it null when the id is empty.
 */
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;

#nullable enable

namespace Aras.Server.GraphNavigation;

internal class NodeType : GraphPartType
{
    #region Properties

    public ItemTypeInfo? ItemType { get; }

    #endregion

    #region Constructors

    public NodeType(string id, string name, ItemTypeInfo? itemType, string? valueBuilderMethodId,
        string? keyBuilderMethodId, IList<TypeProperty> properties, IServerMethodTypeCompiler methodTypeCompiler,
        ICacheMethod cacheMethod) : base(id, name, valueBuilderMethodId,
        keyBuilderMethodId, properties, methodTypeCompiler, cacheMethod)
    {
        ItemType = itemType;
    }

    #endregion
}
