/*
 * Turns a targetScope item into a Scope. The item's action names a server Method, which is
 * compiled and instantiated as a ScopeBuilderBase. The builder is initialised with the item and
 * the connection, and its custom key selects a cached scope container. On a null item the result
 * is null, and any failure to resolve or compile the builder throws ArgumentException.
 */
using System;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Configurator;
using Aras.Server.Core.MethodInvocation.Compilers;
using System.Collections;
using Aras.IOM;

namespace Aras.Server.Configurator
{
  internal class ScopeResolverModule : IScopeResolverModule
  {
    private readonly IServerMethodTypeCompiler _serverMethodTypeCompiler;
    private readonly ICache _cache;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheMethod _cacheMethod;
    private readonly IServerConnection _serverConnection;

    public ScopeResolverModule(IServerConnection serverConnection, IServerMethodTypeCompiler serverMethodTypeCompiler, ICache cache, ICacheItemType cacheItemType, ICacheMethod cacheMethod)
    {
      _cache = cache;
      _cacheItemType = cacheItemType;
      _cacheMethod = cacheMethod;
      _serverMethodTypeCompiler = serverMethodTypeCompiler;
      _serverConnection = serverConnection;
    }

    public Scope BuildScope(Item item)
    {
      if (item is null)
      {
        return null;
      }

      return BuildScopeInternal(item);
    }

    private Scope BuildScopeInternal(Item scope)
    {
      ScopeBuilderBase builder = GetBuilder(scope);

      builder.Init(scope, _serverConnection);

      // Init runs first, so the key and any container built by the factory are derived from this
      // particular item.
      var cacheableScopeKey = CacheableScopeContainer.GetKey(builder.GetCustomKey());
      var cacheableScope = _cache.CacheDriverNotNull<CacheableScopeContainer>(cacheableScopeKey,
                      (ArrayList list) => CacheableScopeContainer.GetInstance(builder, _cacheItemType));

      // Callers get the Scope held in the cached container, keyed by the builder's custom key.
      return cacheableScope.Scope;
    }

    private ScopeBuilderBase GetBuilder(Item scopeItem)
    {
      var actionName = scopeItem.getAction();

      if (string.IsNullOrEmpty(actionName))
      {
        throw new ArgumentException("Item action of targetScope is empty");
      }

      var builderMethodId = _cacheMethod.GetMethodIdByName(actionName);

      if (string.IsNullOrEmpty(builderMethodId))
      {
        throw new ArgumentException($"There is no method : \"{actionName}\"");
      }

      // The as cast yields null when the compiled type is not a ScopeBuilderBase, which leads to
      // the template error below.
      var builder = Activator.CreateInstance(CompileBuilderMethod(builderMethodId)) as ScopeBuilderBase;

      if (builder is null)
      {
        throw new ArgumentException($"Method \"{actionName}\" should use MethodTemplateName - \"CSharp:Aras.Server.Core.Configurator\"");
      }

      return builder;
    }

    private Type CompileBuilderMethod(string builder_method_id)
    {
      return _serverMethodTypeCompiler.DoCompile(builder_method_id);
    }
  }
}
