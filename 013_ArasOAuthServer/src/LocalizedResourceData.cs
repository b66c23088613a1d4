/*
 * Immutable triple of culture name, resource key and text, naming Tuple's Item1 to Item3; equality
 * and hashing come from Tuple and compare all three values.
 */
using System;

namespace Aras.OAuth.Server
{
    internal class LocalizedResourceData : Tuple<string, string, string>
    {
        internal LocalizedResourceData(string cultureName, string key, string value) : base(cultureName, key, value)
        {
        }

        internal string CultureName
        {
            get { return Item1; }
        }

        internal string Key
        {
            get { return Item2; }
        }

        internal string Value
        {
            get { return Item3; }
        }
    }

}
