/*
 * Tags a class with named actions whose ActionType is always "Soap", possibly several per class
 * and not inherited; unlike the other action attributes, it also carries optional settable Alias
 * and CheckSecurity values.
 */
using System;

namespace Aras.Server.Core.Abstractions.Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class SoapActionAttribute : Attribute, INamedActionAttribute
    {
        public const string ActionTypeName = "Soap";
        public string ActionName { get; }
        public string ActionType => ActionTypeName;

        public string Alias { get; set; }
        public bool CheckSecurity { get; set; }

        public SoapActionAttribute(string actionName)
        {
            ActionName = actionName;
        }
    }
}
