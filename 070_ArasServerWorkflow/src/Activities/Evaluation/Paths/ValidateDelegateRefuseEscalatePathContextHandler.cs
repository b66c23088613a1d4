using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;

namespace Aras.Server.Workflow.Activities.Evaluation.Paths
{
  internal sealed class ValidateDelegateRefuseEscalatePathContextHandler : IActionHandler<ValidateDelegateRefuseEscalatePathContext>
  {
    private readonly IErrorLookup _errorLookup;

    public ValidateDelegateRefuseEscalatePathContextHandler(IErrorLookup errorLookup)
    {
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// A delegate, refuse or escalation path must be the only one chosen, and delegation also needs
    /// a target.
    /// </summary>
    public void Invoke(ValidateDelegateRefuseEscalatePathContext action)
    {
      var evaluateActivityArgs = action.EvaluateActivityArgs;
      var pathContext = action.PathContext;
      // Any additional path is rejected, even an ordinary one, so a vote never mixes delegation or
      // refusal with completion.
      if (evaluateActivityArgs.PathsList.Length > 1)
      {
        Soap.SetErrorMessage(action.ResponseDom, FaultCodes.Aras_GeneralServerFault,
          _errorLookup.Lookup("EvaluateActivity_PathNotAlone", pathContext.Name));
        throw new InnovatorServerException(action.ResponseDom);
      }

      if (pathContext.IsDelegate && string.IsNullOrEmpty(evaluateActivityArgs.DelegateTo))
      {
        throw new MissingCriteriaException("Missed required property", new FailedItemDetails(string.Empty, CriteriaType.Property, "DelegateTo"));
      }
    }
  }
}
