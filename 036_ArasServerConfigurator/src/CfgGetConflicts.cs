/*
 * Lists the conflicts a conflict detector finds for a configurator scope and an optional
 * condition, and writes each one into the response as an XML element. Main reads the request item
 * and builds the scope from its targetScope item. It then parses the optional fetch limit and
 * condition, asks the detector for conflict sets and turns each set into XML through
 * ConvertConflictToXml. The detector comes from the virtual GetConflictDetector and is disposed at
 * the end of the using block, so all conversion happens while it is still open.
 */
namespace Aras.Server.Configurator
{
    using System;
    using System.Linq;
    using System.Xml;

    using Aras.IOM;
    using Aras.Server.Configurator.Abstractions.Internal;
    using Aras.Server.Core;
    using Aras.Server.Core.Configurator;

    internal class CfgGetConflicts : IInternalMethod
    {
        /// <summary>
        /// Used only to read the request item through Innovator.
        /// </summary>
        private readonly IServerConnection _iomConnection;
        /// <summary>
        /// Turns the targetScope item into the Scope whose variables both the detector and the
        /// string converter work from.
        /// </summary>
        private readonly IScopeResolverModule _scopeResolver;

        public CfgGetConflicts( IScopeResolverModule scopeResolver, IServerConnection serverConnection )
        {
            _scopeResolver = scopeResolver;
            _iomConnection = serverConnection;
        }

        public void Main( XmlDocument inDom, XmlDocument outDom, Object eventData )
        {
            var item = new Innovator( _iomConnection ).getItemInDom( inDom );
            CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException( item?.node );

            var scopeNode = item.getPropertyItem( "targetScope" );
            CfgInternalMethodHelper.CheckNotNullAndThrowException( scopeNode, "'targetScope' node must be provided" );

            var configuratorScope = _scopeResolver.BuildScope( scopeNode );

            // fetch is optional: absent or empty means no limit, "5" keeps the first five
            // conflicts, "0" gives an empty result, and "-1" or "abc" throws FormatException.
            var fetchString = item.getAttribute( "fetch" );
            int? fetch = null;
            if ( !string.IsNullOrEmpty( fetchString ) )
            {
                if ( int.TryParse( fetchString, out int fetchNum ) )
                {
                    if ( fetchNum < 0 )
                    {
                        throw new FormatException( "\"fetch\" parameter should be a non-negative number." );
                    }

                    fetch = fetchNum;
                }
                else
                {
                    throw new FormatException( "It is impossible to convert \"fetch\" parameter into a number." );
                }
            }

            // The condition element is optional; without it targetExpression is null and the
            // detector is called with null.
            var targetExpression = GetConditionExpression(item.node.SelectSingleNode( "condition" ) as XmlElement);
            var result = Soap.MakeBordersImplementation(outDom);
            // Renders each clause expression in readable propositional form, with variables
            // resolved against the scope's variable list.
            var converter = new ExpressionToStringNotationConverter( configuratorScope.VariableList );
            using ( var conflictDetector = GetConflictDetector( configuratorScope ) )
            {
                var conflicts = conflictDetector.GetConflicts( targetExpression );
                // Take is deferred, so the limit applies while enumerating, and the loop has to
                // stay inside the using block to consume the sequence before the detector is
                // disposed.
                if ( fetch.HasValue )
                {
                    conflicts = conflicts.Take(fetch.Value);
                }

                foreach ( var conflict in conflicts )
                {
                    result.AppendChild( ConvertConflictToXml( outDom, conflict, converter ) );
                }
            }
        }

        /// <summary>
        /// Virtual so that a subclass can supply another IConflictDetector; the caller disposes
        /// whatever is returned.
        /// </summary>
        internal virtual IConflictDetector GetConflictDetector(Scope scope)
        {
            return new ConflictDetector( scope );
        }

        /// <summary>
        /// Returns null when the request has no condition element; otherwise the element's text is
        /// parsed as XML and converted to an expression.
        /// </summary>
        private static ExpressionBase GetConditionExpression( XmlElement conditionNode )
        {
            if ( conditionNode == null )
            {
                return null;
            }

            return ExpressionConverter.Instance.FromXml( CfgInternalMethodHelper.GetXmlNodeFromString( conditionNode.InnerText ) );
        }

        /// <summary>
        /// Builds one Conflict element with one member per clause source. The type checks run in
        /// order, and any source that is not a missing-term, scope-rule or variable source is
        /// reported as "condition". Only rule and variable sources supply an id, and the id
        /// attribute is left out when it is null or empty.
        /// </summary>
        private static XmlElement ConvertConflictToXml(XmlDocument xmlDom, System.Collections.Generic.IEnumerable<ClauseSource> conflict, ExpressionToStringNotationConverter stringNotationConverter)
        {
            var conflictXml = xmlDom.CreateElement("Conflict");
            foreach (var clauseSource in conflict)
            {
                string source;
                string id = null;
                if (clauseSource is MissingTermClauseSource)
                {
                    source = "missinginscope";
                }
                else if (clauseSource is ScopeRuleClauseSource scopeRuleClauseSource)
                {
                    source = "rule";
                    id = scopeRuleClauseSource.Rule.Id;
                }
                else if (clauseSource is VariableClauseSource variableClauseSource)
                {
                    source = "variable";
                    id = variableClauseSource.Variable.Id;
                }
                else
                {
                    source = "condition";
                }

                var clauseSourceXml = xmlDom.CreateElement("member");
                clauseSourceXml.SetAttribute("source", source);
                clauseSourceXml.SetAttribute("propositionalForm", stringNotationConverter.ConvertExpressionToStringNotation(clauseSource.Expression));

                if (!string.IsNullOrEmpty(id))
                {
                    clauseSourceXml.SetAttribute("id", id);
                }

                // The expression's XML is stored as text, so it appears escaped inside member
                // rather than as child elements.
                clauseSourceXml.InnerText = ExpressionConverter.Instance.ToXml(clauseSource.Expression).OuterXml;
                conflictXml.AppendChild(clauseSourceXml);
            }

            return conflictXml;
        }
    }
}
