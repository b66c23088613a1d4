/*
 * Loads the two server methods that give a graph part its data: one computes property values and
 * the other computes a key. The constructor compiles each method by id, falling back to a default
 * method looked up by name, and creates an instance of it. GetValues and GetKey then forward to
 * those instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.GraphNavigation;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.GraphNavigation
{
    internal abstract class GraphPartType
    {
        public string Id { get; }
        public string Name { get; }
        public string ValueBuilderMethodId { get; }
        public string KeyBuilderMethodId { get; }
        public IReadOnlyList<TypeProperty> Properties { get; }

        private const string DefaultValuesBuilderName = "gn_DefaultNodePropertiesBuilder";
        private readonly NodePropertiesGetterBase _valuesGetter;

        private const string DefaultKeyGetterName = "gn_DefaultNodeKeyBuilder";
        private readonly KeyGetterBase _keyGetter;

        protected GraphPartType(
            string id,
             string name,
             string valueBuilderMethodId,
             string keyBuilderMethodId,
             IList<TypeProperty> properties,
             IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod)
        {
            Id = id;
            Name = name;
            ValueBuilderMethodId = valueBuilderMethodId;
            // The property keeps the id as given, so an empty id still reads back as empty even
            // though the default builder runs.
            if (string.IsNullOrEmpty(valueBuilderMethodId))
            {
                valueBuilderMethodId = cacheMethod.GetMethodIdByName(DefaultValuesBuilderName);
            }

            var compiledType = methodTypeCompiler.DoCompile(valueBuilderMethodId);
            // The compiled type needs a parameterless constructor, and the cast below throws
            // InvalidCastException unless the type derives from NodePropertiesGetterBase.
            object valueBuilder = Activator.CreateInstance(compiledType);
            _valuesGetter = (NodePropertiesGetterBase)valueBuilder;

            KeyBuilderMethodId = keyBuilderMethodId;
            if (string.IsNullOrEmpty(keyBuilderMethodId))
            {
                keyBuilderMethodId = cacheMethod.GetMethodIdByName(DefaultKeyGetterName);
            }

            Type compiledKeyType = methodTypeCompiler.DoCompile(keyBuilderMethodId);
            object keyBuilder = Activator.CreateInstance(compiledKeyType);
            _keyGetter = (KeyGetterBase)keyBuilder;

            // ReadOnlyCollection wraps the given list without copying it, so later changes to that
            // list show through Properties; a null list throws ArgumentNullException.
            Properties = new ReadOnlyCollection<TypeProperty>(properties);
        }

        public IDictionary<string, string> GetValues(IList<Item> items, ItemTypeInfo itemType)
        {
            return _valuesGetter.GetPropertyValues(items, Properties, itemType);
        }

        public IDictionary<string, string> GetKey(IList<Item> items)
        {
            return _keyGetter.GetKey(items);
        }

        /// <summary>
        /// Lets callers pass items one by one; the array itself is used as the list.
        /// </summary>
        public IDictionary<string, string> GetKey(params Item[] items) => GetKey((IList<Item>)items);
    }
}
