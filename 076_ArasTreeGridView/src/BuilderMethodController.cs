using System;
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Runs the builder method named by a column: the Method of that id, compiled by the server as
    /// the "CSharp:Aras.TreeGridView.BuilderMethod" template makes it (a class implementing
    /// <see cref="IBuilderMethod"/>), one instance for the controller's life.
    /// </summary>
    internal class BuilderMethodController
    {
        private readonly string _builderMethodId;
        private readonly Innovator _innovator;
        private readonly IServerMethodTypeCompiler _methodTypeCompiler;
        private IBuilderMethod _builderMethod;

        internal BuilderMethodController(string builderMethodId, Innovator innovator, IServerMethodTypeCompiler methodTypeCompiler)
        {
            _builderMethodId = builderMethodId;
            _innovator = innovator;
            _methodTypeCompiler = methodTypeCompiler;
        }

        internal BuilderMethodResult Execute(BuilderMethodArguments args)
        {
            _builderMethod ??= (IBuilderMethod)Activator.CreateInstance(_methodTypeCompiler.DoCompile(_builderMethodId));
            return _builderMethod.Execute(args);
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
