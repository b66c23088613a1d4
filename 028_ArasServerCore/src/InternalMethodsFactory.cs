using Autofac;

namespace Aras.Server.Core
{
    /// <summary>
    /// The server's own method classes by the name a Method's code gives, as the internal method
    /// map finds them; each is made in the request's scope with the services it takes.
    /// </summary>
    internal sealed class InternalMethodsFactory : IInternalMethodsFactory
    {
        private readonly IInternalMethodMap _internalMethodMap;
        private readonly ILifetimeScope _scope;

        public InternalMethodsFactory(IInternalMethodMap internalMethodMap, ILifetimeScope scope)
        {
            _internalMethodMap = internalMethodMap;
            _scope = scope;
        }

        public IInternalMethod GetMethodByTypeName(string typeName)
        {
            var type = _internalMethodMap.GetMethodType(typeName)
                ?? throw new InnovatorServerException("The internal method '" + typeName + "' was not found.");
            return (IInternalMethod)_scope.Resolve(type);
        }
    }
}
