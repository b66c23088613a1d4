using System.Xml;
using Aras.IOM;

namespace Aras.Server.Core.Configurator
{
	/// <summary>
	/// Base of the server methods named by a scope structure request's builder_method: created with
	/// the server connection, given the request and the scope, then asked to extend each item of the
	/// answer. Each step does nothing unless the method overrides it.
	/// </summary>
	public abstract class GetScopeStructureOutputBase
	{
		protected GetScopeStructureOutputBase( IServerConnection serverConnection )
		{
			ServerConnection = serverConnection;
		}

		protected IServerConnection ServerConnection { get; }

		protected XmlElement RequestNode { get; private set; }

		protected Scope Scope { get; private set; }

		public virtual void Init( XmlElement requestNode, Scope scope )
		{
			RequestNode = requestNode;
			Scope = scope;
		}

		public virtual void ExtendScope( Item scopeItem )
		{
		}

		public virtual void ExtendVariable( Item variableItem )
		{
		}

		public virtual void ExtendNamedConstant( Item namedConstantItem )
		{
		}

		public virtual void ExtendRule( Item ruleItem )
		{
		}
	}
}
