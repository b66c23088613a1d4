/*
 * Server method entry point that receives the request and response XML documents. It hands both to
 * the SelectViewFileAction handler through the action processor and ignores eventData.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <remarks>
/// <i>AML sample:</i>
/// <code>
/// &lt;Item type="File_Selector_Interface" action="SelectViewFile" id="1234567890ABCDEF1234567890ABCDEF"&gt;
///   &lt;DisplayHeight&gt;&lt;/DisplayHeight&gt;
///   &lt;DisplayWidth&gt;&lt;/DisplayWidth&gt;
/// &lt;/Item&gt;
/// </code>
/// </remarks>
[IncludeIntoMethodCatalog]
[MethodParameters("inDom", "outDom", "eventData")]
[DynamicReferences(
"Aras.IOM",
"Aras.Server.Core",
"Aras.Server.FileRepresentations",
"Aras.Server.Lorrelin.Logic.3D.Files.Convert")]
internal class SelectViewFile: IInternalMethod
{
    private readonly IActionProcessor _actionProcessor;

    public SelectViewFile
    (
       IActionProcessor actionProcessor
    )
    {
        _actionProcessor = actionProcessor;
    }

    void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        // All the work, including writing the chosen file into outDom, is done in the handler;
        // this method only forwards the documents.
        _actionProcessor.Process(new SelectViewFileAction(inDom, outDom));
    }
}
