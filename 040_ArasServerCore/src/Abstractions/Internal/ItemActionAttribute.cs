/*
 * Marks a class with one or more named actions whose ActionType is always "Item"; the attribute
 * may repeat on one class and is not inherited by subclasses.
 */
using System;

namespace Aras.Server.Core.Abstractions.Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ItemActionAttribute : Attribute, INamedActionAttribute
    {
        public const string ActionTypeName = "Item";
        public string ActionName { get; }
        public string ActionType => ActionTypeName;

        public ItemActionAttribute(string actionName)
        {
            ActionName = actionName;
        }
    }
}
