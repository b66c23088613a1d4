/*
 * Runs before a secure message get. The method entry point wraps the request document in a
 * SecureMessageOnBeforeGetAction. Its handler first processes a license consumption action, then
 * populates the secure message from that request document.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.LorrelinManager;
using Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

namespace Aras.Server.LORRELIN
{
  internal class SecureMessageOnBeforeGet:IInternalMethod
  {
    private readonly IActionProcessor _actionProcessor;

    public SecureMessageOnBeforeGet(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    void IInternalMethod.Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData) =>
      _actionProcessor.Process(new SecureMessageOnBeforeGetAction(inDom));
  }

  internal sealed class SecureMessageOnBeforeGetHandler: IActionHandler<SecureMessageOnBeforeGetAction>
  {
    private readonly IActionProcessor _actionProcessor;

    public SecureMessageOnBeforeGetHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(SecureMessageOnBeforeGetAction action)
    {
      // This comes first, so if it throws, the message is never populated.
      _actionProcessor.Process(new EnsureConsumeLicense());
      _actionProcessor.Process(new PopulateSecureMessage(action.InDom));
    }
  }
}
