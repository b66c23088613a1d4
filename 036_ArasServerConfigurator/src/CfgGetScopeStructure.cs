/*
 * Answers a request for a configurator scope's structure by building a Scope item with its
 * variables, their named constants and its rules as relationships. Main checks that the request is
 * a Method item carrying a targetScope, rejects a misspelled builder node, resolves the Scope and
 * then walks the Scope's variables and rules to build items. An optional output builder, found by
 * method name and compiled at run time, gets Init first and then an Extend call for the scope,
 * each named constant, each variable and each rule. The finished item is copied into the response.
 */
using Aras.IOM;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Configurator;
using Aras.Server.Core.MethodInvocation.Compilers;
using System;
using System.Xml;

namespace Aras.Server.Configurator
{
	/// <summary>
	/// Server method is used to get scope structure by input request.
	/// </summary>
	internal class CfgGetScopeStructure : IInternalMethod
	{
		private readonly ICacheMethod _cacheMethod;
		private readonly IServerMethodTypeCompiler _methodTypeCompiler;
		private readonly IScopeResolverModule _scopeResolver;
		private readonly IServerConnection _serverConnection;

		#region Constructors

		public CfgGetScopeStructure(ICacheMethod cacheMethod, IServerMethodTypeCompiler methodTypeCompiler, IScopeResolverModule scopeResolver, IServerConnection serverConnection)
		{
			_cacheMethod = cacheMethod;
			_methodTypeCompiler = methodTypeCompiler;
			_scopeResolver = scopeResolver;
			_serverConnection = serverConnection;
		}

		// --- Private methods ---

		private Type CompileBuilderMethod(string builder_method_id)
		{
			// The compiled type is created with the server connection as its only constructor
			// argument in Main, so a builder needs a constructor taking that argument.
			return _methodTypeCompiler.DoCompile(builder_method_id);
		}
		#endregion Constructors

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var requestItem = new Innovator(_serverConnection);

			Item methodItem = requestItem.getItemInDom(inDom);
			XmlElement methodNode = methodItem?.node;

			CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException(methodNode);

			Item targetScope = methodItem.getPropertyItem(ConfiguratorSchema.Properties.TargetScope);
			CfgInternalMethodHelper.CheckNotNullAndThrowException(targetScope, "'targetScope' node must be provided");

			// Runs before the scope is resolved, so a request with the misspelled builder node
			// fails before any scope work is done.
			CheckIfIncorrectOutputBuilderMethodNodeNameIsUsedAndThrowException(methodNode);

			Scope scope = _scopeResolver.BuildScope(targetScope);

			GetScopeStructureOutputBase outputBuilderMethod = null;
			string builder_method_name = BaseXml.GetNodeElement(methodNode, ConfiguratorSchema.NodeName.OutputBuilderMethod);
			if (builder_method_name != null)
			{
				string builder_method_id = _cacheMethod.GetMethodIdByName(builder_method_name);
				// The as-cast yields null for a compiled type not derived from
				// GetScopeStructureOutputBase, which is reported as an ArgumentException naming
				// the builder method id property.
				outputBuilderMethod = Activator.CreateInstance(CompileBuilderMethod(builder_method_id), _serverConnection) as GetScopeStructureOutputBase;
				if (outputBuilderMethod == null)
					throw new ArgumentException(ConfiguratorSchema.Properties.BuilderMethodId);
			}

			// Init receives the request node and the resolved scope before any Extend call. With
			// no builder named, every builder call is skipped and only the default properties are
			// written.
			outputBuilderMethod?.Init(methodNode, scope);

			var resultItem = CfgInternalMethodHelper.newItemEx(requestItem, ConfiguratorSchema.ItemType.Scope);
			resultItem.setID(scope.Id);
			resultItem.setProperty(ConfiguratorSchema.Properties.Name, scope.Name);

			outputBuilderMethod?.ExtendScope(resultItem);

			foreach (Variable variable in scope.VariableList)
			{
				var variableItem = CfgInternalMethodHelper.newItemEx(requestItem, ConfiguratorSchema.ItemType.Variable);
				variableItem.setID(variable.Id);

				variableItem.setProperty(ConfiguratorSchema.Properties.Id, variable.Id);
				variableItem.setProperty(ConfiguratorSchema.Properties.Name, variable.Name);

				if (variable.Enum != null)
				{
					foreach (INamedConstant namedConstant in variable.Enum.NamedConstantList)
					{
						var namedConstantItem = CfgInternalMethodHelper.newItemEx(requestItem, ConfiguratorSchema.ItemType.NamedConstant);
						namedConstantItem.setID(namedConstant.Id);

						// A null constant value leaves the value property null. A value type other
						// than DateTime, int or string gets no value property at all, only id and
						// name.
						string value = namedConstant.GetValue() != null ? namedConstant.GetValue().ToString() : null;
						namedConstantItem.setProperty(ConfiguratorSchema.Properties.Id, namedConstant.Id);
						if (namedConstant.ValueType == typeof(DateTime))
						{
							namedConstantItem.setProperty(ConfiguratorSchema.Properties.DateTimeValue, value);
						}
						else if (namedConstant.ValueType == typeof(int))
						{
							namedConstantItem.setProperty(ConfiguratorSchema.Properties.IntValue, value);
						}
						else if (namedConstant.ValueType == typeof(string))
						{
							namedConstantItem.setProperty(ConfiguratorSchema.Properties.StringValue, value);
						}
						namedConstantItem.setProperty(ConfiguratorSchema.Properties.Name, namedConstant.Name);

						// Called before the constant is attached to its variable, so the builder
						// changes the item on its own.
						outputBuilderMethod?.ExtendNamedConstant(namedConstantItem);

						variableItem.addRelationship(namedConstantItem);
					}
				}

				// Called after all of the variable's named constants are attached, so the builder
				// sees them as relationships.
				outputBuilderMethod?.ExtendVariable(variableItem);

				resultItem.addRelationship(variableItem);
			}

			foreach (Rule rule in scope.RuleList)
			{
				var ruleItem = CfgInternalMethodHelper.newItemEx(requestItem, ConfiguratorSchema.ItemType.Rule);
				ruleItem.setID(rule.Id);

				ruleItem.setProperty(ConfiguratorSchema.Properties.Id, rule.Id);
				ruleItem.setProperty(ConfiguratorSchema.Properties.Name, rule.Name);

				XmlDocument ruleDom = ruleItem.dom;
				XmlNode definitionNode = ruleDom.CreateElement(ConfiguratorSchema.NodeName.Definition);
				// The rule definition is stored as serialized XML text inside the definition
				// element, not as child nodes, so a reader has to parse the string again.
				definitionNode.InnerText = ExpressionConverter.Instance.ToXml(rule.Definition).OuterXml;
				ruleDom.DocumentElement.AppendChild(definitionNode);

				outputBuilderMethod?.ExtendRule(ruleItem);

				resultItem.addRelationship(ruleItem);
			}

			// Create result node container
			XmlNode resultContainerNode = Soap.MakeBordersImplementation(outDom);
			// ImportNode makes a deep copy because the result item belongs to its own document and
			// cannot be appended to outDom directly.
			resultContainerNode.AppendChild(outDom.ImportNode(resultItem.dom.DocumentElement, true));
		}

		private static void CheckIfIncorrectOutputBuilderMethodNodeNameIsUsedAndThrowException(XmlNode node)
		{
			// A request that uses the misspelled name is rejected with a message naming the
			// correct one.
			if (node.SelectSingleNode("output_buider_method") != null)
			{
				throw new InnovatorServerException("Incorrect node name \"output_buider_method\" of output builder method " +
					"is used. Use \"output_builder_method\" instead.");
			}
		}
	}
}
