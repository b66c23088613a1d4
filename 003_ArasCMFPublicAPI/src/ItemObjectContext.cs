/*
 * Creates ItemContext objects bound to one Innovator connection. Each New overload builds the
 * object with its parameterless constructor and calls Initialize with this context and an item.
 * The item is either the one passed in or a new one of the object's Type with the requested
 * action. Then the caller's initializer runs.
 */
using Aras.IOM;
using System;

namespace Aras.CMF.PublicAPI
{
    internal class ItemObjectContext
    {
        private Innovator innovator;

        public ItemObjectContext(Aras.IOM.Innovator innovator)
        {
            this.innovator = innovator;
        }

        public Innovator Innovator => this.innovator;

        public T New<T>(Item item) 
            where T : ItemContext, new()
        {
            return this.New<T>(item, delegate { });
        }

        public T New<T>(Item item, Action<T> objectInitializer) 
            where T : ItemContext, new()
        {
            var result = new T();
            result.Initialize(this, item);
            objectInitializer(result);
            return result;
        }

        public T New<T>(string action, Action<T> objectInitializer) 
            where T : ItemContext, new()
        {
            var result = new T();
            result.Initialize(this, this.Innovator.newItem(result.Type, action));
            objectInitializer(result);
            return result;
        }
    }
}
