/*
 * Tags a class with named actions whose ActionType is always "Relationship"; one class may carry
 * several of these, and subclasses do not inherit them.
 */
using System;

namespace Aras.Server.Core.Abstractions.Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ItemRelationshipActionAttribute : Attribute, INamedActionAttribute
    {
        public const string ActionTypeName = "Relationship";
        public string ActionName { get; }
        public string ActionType => ActionTypeName;

        public ItemRelationshipActionAttribute(string actionName)
        {
            ActionName = actionName;
        }
    }
}
