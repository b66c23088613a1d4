/*
 * Base for parameter kinds; subclasses must supply the value equality and hashing that
 * method-definition lookup relies on.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal abstract class QueryValueType : IEquatable<QueryValueType>
	{
		public abstract bool Equals(QueryValueType other);

		public abstract override int GetHashCode();

		public abstract override bool Equals(object obj);
	}
}
