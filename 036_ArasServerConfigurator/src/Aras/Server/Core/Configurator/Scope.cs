using System;
using System.Collections;
using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.Core.Configurator
{
	/// <summary>Values kept by key; a missing key reads as the default value.</summary>
	public interface IKeyedItemCollection<TKey, TValue>
	{
		TValue this[TKey key] { get; set; }
	}

	/// <summary>
	/// A configurator scope: variables with their allowed values, and rules over them. It also keeps
	/// the items a solver stores for the scope (see ScopeKeyedItemCollectionExtensions).
	/// </summary>
	public class Scope : IKeyedItemCollection<string, object>
	{
		private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

		public string Id { get; set; }

		public string Name { get; set; }

		public List<Variable> VariableList { get; } = new List<Variable>();

		public List<Rule> RuleList { get; } = new List<Rule>();

		object IKeyedItemCollection<string, object>.this[string key]
		{
			get
			{
				lock( _items )
				{
					return _items.TryGetValue( key, out var item ) ? item : null;
				}
			}
			set
			{
				lock( _items )
				{
					_items[key] = value;
				}
			}
		}
	}

	/// <summary>A scope handed out to callers, who read it but don't change it.</summary>
	public class ReadOnlyScope
	{
		public ReadOnlyScope( Scope scope )
		{
			Scope = scope;
		}

		internal Scope Scope { get; }

		public string Id => Scope.Id;

		public string Name => Scope.Name;

		public IReadOnlyList<Variable> VariableList => Scope.VariableList;

		public IReadOnlyList<Rule> RuleList => Scope.RuleList;
	}

	/// <summary>How a variable takes its values.</summary>
	public enum BehaviorType
	{
		Switch,
		Select,
		Modeling,
		ExactlyOne,
		Nullable,
		Static,
		Output,
		Error,
	}

	public class Variable
	{
		public Variable( string name = null, BehaviorType behaviorType = BehaviorType.Switch )
		{
			Name = name;
			BehaviorType = behaviorType;
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public BehaviorType BehaviorType { get; set; }

		/// <summary>The values the variable may take; null when it has none.</summary>
		public Enum Enum { get; set; }
	}

	/// <summary>A named list of the values (named constants) of one data type.</summary>
	public class Enum
	{
		private readonly List<INamedConstant> _namedConstants = new List<INamedConstant>();

		public Enum( DataType dataType )
		{
			DataType = dataType;
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public DataType DataType { get; }

		public IReadOnlyList<INamedConstant> NamedConstantList => _namedConstants;

		public void AddNamedConstant( INamedConstant namedConstant )
		{
			_namedConstants.Add( namedConstant ?? throw new ArgumentNullException( nameof( namedConstant ) ) );
		}
	}

	public interface INamedConstant
	{
		string Id { get; }

		string Name { get; }

		Type ValueType { get; }

		object GetValue();
	}

	public class NamedConstant<T> : INamedConstant
	{
		private T _value;

		public NamedConstant( string id, string name )
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }

		public string Name { get; }

		public Type ValueType => typeof( T );

		public object GetValue() => _value;

		public void SetValue( T value )
		{
			_value = value;
		}
	}

	public class Rule
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public ExpressionBase Definition { get; set; }
	}

	/// <summary>
	/// Base of the server methods that build a scope (method template "CSharp:Aras.Server.Core.Configurator").
	/// Init is called first with the targetScope item; the cache key and dependencies come from the
	/// initialised builder, and BuildScope runs only on a cache miss.
	/// </summary>
	public abstract class ScopeBuilderBase
	{
		protected Item ScopeItem { get; private set; }

		protected IServerConnection ServerConnection { get; private set; }

		public virtual void Init( Item scopeItem, IServerConnection serverConnection )
		{
			ScopeItem = scopeItem;
			ServerConnection = serverConnection;
		}

		public abstract ArrayList GetCustomKey();

		public abstract Scope BuildScope();

		public abstract string[] GetGuidsItemDependsOn();

		public abstract IEnumerable<string> GetItemTypeNamesItemDependsOn();
	}

	public interface ISolverStateSnapshot : IDisposable
	{
	}

	public interface IScopeSolverStateSnapshot : ISolverStateSnapshot
	{
	}

	public interface ISatBooleanVariableContextStateSnapshot
	{
	}
}
