/*
 * Runs the post method right away on a copy of one item. If it succeeds, a promote email for the
 * transition's target state is recorded in the current transaction.
 */
namespace Aras.Server.Lifecycle.ItemPromotion.Transition.PostMethodsStrategies;

using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

internal sealed class PostMethodsInTxnHandler : IActionHandler<PostMethodsInTxn>
{
    private readonly ITransaction _transaction;
    private readonly IApplyMethod _applyMethod;

    public PostMethodsInTxnHandler(
        ITransaction transaction,
        IApplyMethod applyMethod)
    {
        _transaction = transaction;
        _applyMethod = applyMethod;
    }

    public void Invoke(PostMethodsInTxn action)
    {
        (var item, var transition) = action;

        var inDom = BaseXml.CreateNewXMLDocument();
        var outDom = BaseXml.CreateNewXMLDocument();
        // ImportNode copies the item into outDom, so the action attribute set next lands on the
        // copy and not on the caller's element.
        item = (XmlElement)outDom.AppendChild(outDom.ImportNode(item, true))!;
        item.SetAttribute("action", transition.PostMethod!.Name);

        _applyMethod.ApplyMethodInternal(outDom, inDom);

        if (Soap.HasAnyFault(inDom))
        {
            // The fault document is not passed on; the exception carries only a general server
            // fault code and the readable message.
            throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, Soap.GetHumanReadableFaultMessage(inDom));
        }

        // The email record names the item only by the type and id read from the copy.
        _transaction.TransactionAddPromoteEmail(transition.ToState.Id, transition.Id, $"<Item type=\"{item.GetAttribute("type")}\" id=\"{item.GetAttribute("id")}\" />");
    }
}
