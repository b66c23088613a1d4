/*
 * Tags a class with the interface it customizes; the constructor throws on a null or non-interface
 * type, so the read-only property only holds an interface.
 */
using System;

namespace Aras.Server.CustomizationsFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomDecoratorAttribute : Attribute
    {
        public CustomDecoratorAttribute(Type customizedInterface)
        {
            if (customizedInterface == null)
            {
                throw new ArgumentNullException(nameof(customizedInterface));
            }

            // Runs after the null check so that Name can be read for the message.
            if (!customizedInterface.IsInterface)
            {
                throw new ArgumentException("Type " + customizedInterface.Name + " is not an interface.");
            }

            CustomizedInterface = customizedInterface;
        }

        public Type CustomizedInterface
        {
            get;
        }
    }
}
