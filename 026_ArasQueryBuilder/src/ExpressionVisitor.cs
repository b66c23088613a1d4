namespace Aras.QueryBuilder
{
    /// <summary>
    /// Double-dispatch target for the traversal; one abstract overload per node kind, so each new
    /// node type needs a Visit here and a case in the traversal.
    /// </summary>
    internal abstract class ExpressionVisitor
    {
        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(AndExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(OrExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(NotExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(EqualExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(NotEqualExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(GreaterExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(LessExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(GreaterOrEqualExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(LessOrEqualExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(LikeExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(TrueExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(FalseExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(NullExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(ExistsExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(MethodCallExpression expression);

        /// <summary>Visits the specified expression.</summary>
        /// <param name="expression">Instance of expressions to visit.</param>
        public abstract void Visit(InExpression expression);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(Constant value);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(Count value);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(Property value);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(Variable value);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(DataModel.Any value);

        /// <summary>Visits the specified value.</summary>
        /// <param name="value">Instance of values to visit.</param>
        public abstract void Visit(DataModel.All value);
    }

    /// <summary>
    /// No-op implementation of every overload, so a subclass overrides only the nodes it cares
    /// about.
    /// </summary>
    internal abstract class ExpressionVisitorEmpty : ExpressionVisitor
    {
        /// <inheritdoc />
        public override void Visit(AndExpression expression) { }

        /// <inheritdoc />
        public override void Visit(OrExpression expression) { }

        /// <inheritdoc />
        public override void Visit(NotExpression expression) { }

        /// <inheritdoc />
        public override void Visit(EqualExpression expression) { }

        /// <inheritdoc />
        public override void Visit(NotEqualExpression expression) { }

        /// <inheritdoc />
        public override void Visit(GreaterExpression expression) { }

        /// <inheritdoc />
        public override void Visit(LessExpression expression) { }

        /// <inheritdoc />
        public override void Visit(GreaterOrEqualExpression expression) { }

        /// <inheritdoc />
        public override void Visit(LessOrEqualExpression expression) { }

        /// <inheritdoc />
        public override void Visit(LikeExpression expression) { }

        /// <inheritdoc />
        public override void Visit(TrueExpression expression) { }

        /// <inheritdoc />
        public override void Visit(FalseExpression expression) { }

        /// <inheritdoc />
        public override void Visit(NullExpression expression) { }

        /// <inheritdoc />
        public override void Visit(ExistsExpression expression) { }

        /// <inheritdoc />
        public override void Visit(MethodCallExpression expression) { }

        /// <inheritdoc />
        public override void Visit(InExpression expression) { }

        /// <inheritdoc />
        public override void Visit(Constant value) { }

        /// <inheritdoc />
        public override void Visit(Count value) { }

        /// <inheritdoc />
        public override void Visit(Property value) { }

        /// <inheritdoc />
        public override void Visit(Variable value) { }

        /// <inheritdoc />
        public override void Visit(DataModel.Any value) { }

        /// <inheritdoc />
        public override void Visit(DataModel.All value) { }
    }
}
