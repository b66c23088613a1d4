/*
 * Checks that a configurator scope is solvable and that every enumerated variable value can occur
 * in at least one solution, then writes a Validation element into the result node. Main builds the
 * scope into the shared _scope field and asks the solver for one unconstrained solution. If there
 * is none, the result is false with a single error. Otherwise each variable = named-constant pair
 * missing from that first solution is tested with its own solver run, and every pair that never
 * appears becomes an EQ detail under one error. The nested XmlObject classes build the response
 * XML through chained calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Configurator;
using Aras.IOM;

namespace Aras.Server.Configurator
{
  internal class CfgValidateScope : IInternalMethod
  {
    private readonly IConfiguratorServices _configurator;
    private readonly IScopeResolverModule _scopeResolver;
    private readonly IServerConnection _serverConnection;

    /// <summary>
    /// Set by Main before FindSolution and BuildAvailability run, and both of them read it, so
    /// neither works until BuildScope has been called.
    /// </summary>
    private Scope _scope;

    public CfgValidateScope(IConfiguratorServices configurator, IScopeResolverModule scopeResolver, IServerConnection serverConnection)
    {
      _configurator = configurator;
      _scopeResolver = scopeResolver;
      _serverConnection = serverConnection;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      var thisItem = new Innovator(_serverConnection).getItemInDom(inDom);

      CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException(thisItem?.node);

      var targetScopeElement = thisItem.getPropertyItem("targetScope");
      CfgInternalMethodHelper.CheckNotNullAndThrowException(targetScopeElement, "'targetScope' node must be provided");

      _scope = _scopeResolver.BuildScope(targetScopeElement);

      // A null condition means no constraint, so this is the first combination of the whole scope,
      // or null when the scope has no solution.
      var assumptions = FindSolution(null);

      var response = new ValidationResponse(Soap.GetResultNodeFromResponse(outDom));
      response.SetAttribute("type", "Validation");
      ScopeValidation(response, assumptions);

      // The availability check is skipped when there is no solution; ScopeValidation has already
      // marked the result false in that case.
      if (assumptions != null)
      {
        ScopeNamedConstantsAvailabilityValidate(response, assumptions);
      }
    }

    /// <summary>
    /// TrySetResult writes "true" only if no result exists yet, and SetResult("false") then
    /// overwrites it. A result already set to false therefore stays false.
    /// </summary>
    internal static void ScopeValidation(ValidationResponse validationResponse,
                                                      IEnumerable<ExpressionTerm> combination)
    {
      validationResponse.TrySetResult("true");
      if (combination == null)
      {
        validationResponse.SetResult("false")
                          .AddError()
                          .SetName("Validate Scope")
                          .SetMessage("The problem does not have an optimal solution!");
      }
    }

    internal void ScopeNamedConstantsAvailabilityValidate(ValidationResponse validationResponse,
                                                                       IEnumerable<ExpressionTerm> combination)
    {
      validationResponse.TrySetResult("true");

      // Availability maps each variable = constant term to whether some solution contains it.
      // Terms taken from the base solution count as available without another solver run.
      var availability = BuildAvailability(combination);

      // These map variable ids to variable names and constant ids to constant names for the EQ
      // detail attributes. Each id is stored once.
      var varToNC = new Dictionary<string, string>();
      var ncToVar = new Dictionary<string, string>();
      var conflicts = new List<KeyValuePair<string, string>>();

      var selectedErrorCount = 0;
      foreach (var variable in _scope.VariableList)
      {

        if (variable.Enum is null)
        {
          continue;
        }

        var varOperandVariable = new TermOperandVariable(variable.Id);
        foreach (var namedConstant in variable.Enum.NamedConstantList)
        {
          var ncOperandNamedConstant = new TermOperandNamedConstant(namedConstant.Id);
          var term = ExpressionTermFlyweightFactory.Instance.GetExpressionTerm(
                                                                      TermOperator.Equal,
                                                                      varOperandVariable,
                                                                      ncOperandNamedConstant);
          // The lookup depends on the flyweight factory producing terms that compare equal to
          // those created in BuildAvailability.
          if (availability[term])
          {
            continue;
          }

          if (!varToNC.ContainsKey(variable.Id))
          {
            varToNC.Add(variable.Id, variable.Name);
          }

          if (!ncToVar.ContainsKey(namedConstant.Id))
          {
            ncToVar.Add(namedConstant.Id, namedConstant.Name);
          }

          // Stored as named-constant/variable pairs, so variables sharing the same constant id are
          // each listed.
          if (string.IsNullOrEmpty(conflicts.FirstOrDefault(x => x.Key == namedConstant.Id && x.Value == variable.Id).Key))
          {
            conflicts.Add(new KeyValuePair<string, string>(namedConstant.Id, variable.Id));
          }
          // This counts every unavailable pair, and the message reports that count. Example: Color
          // has Red, Blue and Green, and only Green never solves, so the message reads "1 values
          // are not available" with one EQ node.
          selectedErrorCount++;
        }
      }

      if (selectedErrorCount > 0)
      {
        var errorDetails = validationResponse.SetResult("false")
                                             .AddError()
                                             .SetName("Scope Named Constants Availability Validate")
                                             .SetMessage(string.Format(CultureInfo.InvariantCulture, "{0} values are not available", selectedErrorCount))
                                             .SetDetails();
        foreach (var conflict in conflicts)
        {
          var nc = conflict.Key;
          var eq = errorDetails.AddNode("EQ");
          eq.AddNode("variable")
            .SetAttribute("name", varToNC[conflict.Value])
            .SetAttribute("id", conflict.Value);
          eq.AddNode("named-constant")
            .SetAttribute("name", ncToVar[nc])
            .SetAttribute("id", nc);
        }
      }
    }

    /// <summary>
    /// Each call opens and disposes its own solver. With a condition, this returns the first
    /// combination that satisfies it, or null if none does.
    /// </summary>
    private IEnumerable<ExpressionTerm> FindSolution(IEnumerable<ExpressionTerm> solutionToCheck)
    {
      using (var solver = _configurator.CreateSolver(_scope))
      {
        return solver.FindAllCombinations(null, ConvertTermsToConditionExpression(solutionToCheck))
                     .FirstOrDefault();
      }
    }

    /// <summary>
    /// Example: if the base solution holds Color=Red, that term is true at once, while Color=Blue
    /// and Color=Green each cost one solver run constrained to that term. A term counts as
    /// available only if the returned combination actually contains it.
    /// </summary>
    private IDictionary<ExpressionTerm, bool> BuildAvailability(IEnumerable<ExpressionTerm> combination)
    {
      var availability = combination?.ToDictionary(term => term, value => true) ?? new Dictionary<ExpressionTerm, bool>();
      foreach (var variable in _scope.VariableList)
      {
        if (variable.Enum is null)
        {
          continue;
        }

        var varOperandVariable = new TermOperandVariable(variable.Id);
        foreach (var namedConstant in variable.Enum.NamedConstantList)
        {
          var ncOperandNamedConstant = new TermOperandNamedConstant(namedConstant.Id);
          var term = ExpressionTermFlyweightFactory.Instance.GetExpressionTerm(
                                                                      TermOperator.Equal,
                                                                      varOperandVariable,
                                                                      ncOperandNamedConstant);
          if (availability.ContainsKey(term))
          {
            continue;
          }

          var solution = FindSolution(new[] { term });
          var isAvailable = solution?.ToHashSet().Contains(term) ?? false;
          availability[term] = isAvailable;
        }
      }

      return availability;
    }

    /// <summary>
    /// Null terms give a null condition, which is the unconstrained case. Otherwise the terms are
    /// ANDed together.
    /// </summary>
    private static ExpressionLogical ConvertTermsToConditionExpression(IEnumerable<ExpressionTerm> terms)
    {
      if (terms is null)
      {
        return null;
      }
      var condition = new ExpressionLogical(ExpressionType.Conjunction);
      condition.InnerExpressions.AddRange(terms);
      return condition;
    }

    /// <summary>
    /// Wraps an appended XML element. The setters return this so calls can be chained, and AddNode
    /// returns a wrapper of the new child element.
    /// </summary>
    internal class XmlObject
    {
      protected XmlElement node;

      internal XmlObject(XmlElement containerNode, string name)
      {
        node = BaseXml.AppendNewNode(containerNode, name);
      }

      internal XmlObject SetAttribute(string name, string value)
      {
        node.SetAttribute(name, value);

        return this;
      }

      internal XmlObject SetNode(string name, string value)
      {
        BaseXml.AppendNewNode(node, name).InnerText = value;

        return this;
      }

      internal XmlObject AddNode(string name)
      {
        return new XmlObject(node, name);
      }
    }

    internal class ValidationResponse : XmlObject
    {
      internal ValidationResponse(XmlElement containerNode) : base(containerNode, "Validation")
      { }

      internal ValidationResponse SetResult(string value)
      {
        SetAttribute("result", value);

        return this;
      }

      /// <summary>
      /// Writes the result only when none is present, so a false result set earlier is never
      /// changed back to true.
      /// </summary>
      internal ValidationResponse TrySetResult(string value)
      {
        if (string.IsNullOrEmpty(node.GetAttribute("result")))
        {
          SetAttribute("result", value);
        }

        return this;
      }

      internal ValidationError AddError()
      {
        return new ValidationError(node);
      }
    }

    internal class ValidationError : XmlObject
    {
      internal ValidationError(XmlElement containerNode) : base(containerNode, "Error")
      { }

      internal ValidationError SetName(string name)
      {
        SetNode("Name", name);

        return this;
      }

      internal ValidationError SetMessage(string message)
      {
        SetNode("Message", message);

        return this;
      }

      /// <summary>
      /// Adds an empty details element where the caller appends EQ entries.
      /// </summary>
      internal XmlObject SetDetails()
      {
        return AddNode("details");
      }
    }
  }
}
