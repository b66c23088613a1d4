using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Runs the builder method named by a column: a loaded class that implements
    /// <see cref="IBuilderMethod"/> (as the server's methods made from the
    /// "CSharp:Aras.TreeGridView.BuilderMethod" template are), found by its name or full name.
    /// </summary>
    internal class BuilderMethodController
    {
        private readonly string _builderMethodId;
        private readonly Innovator _innovator;
        private IBuilderMethod _builderMethod;

        internal BuilderMethodController(string builderMethodId, Innovator innovator)
        {
            _builderMethodId = builderMethodId;
            _innovator = innovator;
        }

        internal BuilderMethodResult Execute(BuilderMethodArguments args)
        {
            _builderMethod ??= CreateBuilderMethod();
            return _builderMethod.Execute(args);
        }

        private IBuilderMethod CreateBuilderMethod()
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetLoadableTypes)
                .FirstOrDefault(t => typeof(IBuilderMethod).IsAssignableFrom(t) && !t.IsAbstract
                    && (string.Equals(t.Name, _builderMethodId, StringComparison.Ordinal) || string.Equals(t.FullName, _builderMethodId, StringComparison.Ordinal)));
            if (type == null)
            {
                throw new ArgumentException($"Builder method '{_builderMethodId}' is not found.");
            }
            return (IBuilderMethod)Activator.CreateInstance(type);
        }

        private static IEnumerable<Type> GetLoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// What a builder method gets for one cell: the row's items and the column it fills.
    /// </summary>
    public class BuilderMethodArguments
    {
        public BuilderMethodArguments(IReadOnlyCollection<TreeRowItem> contextItems)
        {
            ContextItems = contextItems;
        }

        public IReadOnlyCollection<TreeRowItem> ContextItems { get; }

        public ColumnDefinition ColumnDefinition { get; set; }

        /// <summary>
        /// The column's mapping for the row's definition, or null.
        /// </summary>
        public ColumnMapping ColumnMapping { get; set; }

        public TreeGridViewDefinition ViewDefinition { get; set; }

        public Innovator Innovator { get; set; }

        public IContextState RequestState { get; set; }
    }

    /// <summary>
    /// What a builder method returns for one cell.
    /// </summary>
    public class BuilderMethodResult
    {
        public BuilderMethodResultItem BuilderMethodResultItem { get; set; }
    }

    public class BuilderMethodResultItem
    {
        public TreeCell TreeCell { get; set; }
    }
}
