/*
 * Clones a Form item under a new name. It checks that the request holds a Form with a non-empty
 * newFormName attribute and copies the item through the export/import service into the output
 * document. It then renames the copy and sends it as an update. Each failure writes a SOAP fault
 * into the output document and stops, and the update response finally replaces the output
 * document's contents.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
  internal sealed class CloneFormHandler : IActionHandler<CloneForm>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IExportImport _exportImport;
    private readonly IUpdateItem _updateItem;

    public CloneFormHandler(
      IErrorLookup errorLookup,
      IExportImport exportImport,
      IUpdateItem updateItem)
    {
      _errorLookup = errorLookup;
      _exportImport = exportImport;
      _updateItem = updateItem;
    }

    public void Invoke(CloneForm action)
    {
      XmlDocument inDom = action.InDom;
      XmlDocument outDom = action.OutDom;

      XmlElement formNode = (XmlElement)inDom.SelectSingleNode("//Item[@type='Form']");
      if (formNode == null)
      {
        string errorMessage = _errorLookup.Lookup("CloneForm_InternalError");
        Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Form: CloneForm: Form is not found in the request");
        return;
      }

      // A missing attribute and an empty one both lead to the NewFormNameNotSpecified fault below.
      string newFormName = string.Empty;
      if (formNode.HasAttribute("newFormName"))
      {
        newFormName = formNode.GetAttribute("newFormName");
      }
      if (string.IsNullOrEmpty(newFormName))
      {
        string errorMessage = _errorLookup.Lookup("CloneForm_NewFormNameNotSpecified");
        Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorMessage);
        return;
      }

      _exportImport.CopyItem2Internal(inDom, outDom);

      // A fault raised by the copy stays in outDom as the response.
      if (Soap.HasAnyFault(outDom))
      {
        return;
      }

      // The Form is looked up again in the copy result, because the rename must apply to the
      // copied item, not the request.
      formNode = (XmlElement)outDom.SelectSingleNode("//Item[@type='Form']");
      if (formNode == null)
      {
        string errorMessage = _errorLookup.Lookup("CloneForm_InternalError");
        Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Form: CloneForm: Form is not found in the result of Copy");
        return;
      }

      // Marking the copy for update makes the call below save the new name onto it.
      formNode.SetAttribute("action", "update");
      XmlItem.SetItemProperty(formNode, "name", newFormName);
      // The update writes into a fresh document, whose root then overwrites outDom, so the caller
      // receives the update result instead of the copy.
      XmlDocument updateResponse = BaseXml.CreateNewXMLDocument();
      _updateItem.UpdateItem(outDom, updateResponse);
      outDom.LoadXml(updateResponse.DocumentElement.OuterXml);
    }
  }
}
