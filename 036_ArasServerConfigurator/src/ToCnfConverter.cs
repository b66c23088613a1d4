/*
 * Base for converters that turn a boolean expression into CNF clause lists; the constructor
 * rejects a null expression.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal abstract class ToCnfConverter
    {
        internal ExpressionBase expression { get; set; }


        internal ToCnfConverter(ExpressionBase expression)
        {
            this.expression = expression ?? throw new ArgumentNullException("expression");
        }



        public abstract IEnumerable<List<ClauseLiteral>> GetClauses();
    }
}
