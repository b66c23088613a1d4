/*
 * Describes a connector's type. On top of the id, name, builder methods and properties handled by
 * its base, it keeps the item type the connector stands for, which the default connector sets to
 * null.
 */
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.GraphNavigation
{
    internal class ConnectorType : GraphPartType
    {
        public ItemTypeInfo ItemType { get; }

        public ConnectorType(
            string id,
            string name,
            ItemTypeInfo itemType,
            string valueBuilderMethodId,
            string keyBuilderMethodId,
            IList<TypeProperty> properties,
            IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod) : base(id, name, valueBuilderMethodId, keyBuilderMethodId, properties, methodTypeCompiler, cacheMethod)
        {
            ItemType = itemType;
        }
    }
}
