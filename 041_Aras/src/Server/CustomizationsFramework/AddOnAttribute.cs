/*
 * Tags a class with an interface type and a lifetime; the constructor rejects a null or
 * non-interface type, so both read-only properties hold checked values.
 */
using System;

namespace Aras.Server.CustomizationsFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddOnAttribute : Attribute
    {
        public AddOnAttribute(Type addOnInterface, AddOnLifeTime addOnLifeTime)
        {
            if (addOnInterface == null)
            {
                throw new ArgumentNullException(nameof(addOnInterface));
            }

            // Comes after the null check so that reading Name below never dereferences null.
            if (!addOnInterface.IsInterface)
            {
                throw new ArgumentException("Type " + addOnInterface.Name + " is not an interface.");
            }

            AddOnInterface = addOnInterface;
            AddOnLifeTime = addOnLifeTime;
        }

        public Type AddOnInterface
        {
            get;
        }

        public AddOnLifeTime AddOnLifeTime
        {
            get;
        }
    }
}
