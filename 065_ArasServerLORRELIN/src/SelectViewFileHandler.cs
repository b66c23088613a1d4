/*
 * Picks the file a viewer should open for the item named in the request and writes it into the
 * response. After the license step, it reloads the item and reads the World LORRELIN preference.
 * That preference sets the order in which the hwf file and the native file with an SCS
 * representation are tried. When neither source yields a file, outDom is left untouched.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.LorrelinManager;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="InDom">Request xml.</param>
/// <param name="OutDom">Response xml.</param>
internal sealed record SelectViewFileAction
(
    XmlDocument InDom,
    XmlDocument OutDom
): IAction;

internal sealed class SelectViewFileHandler: IActionHandler<SelectViewFileAction>
{
    private readonly Innovator _innovator;
    private readonly IActionProcessor _actionProcessor;

    public SelectViewFileHandler
    (
         IServerConnection serverConnection,
         IActionProcessor actionProcessor
    )
    {
        _innovator = new Innovator(serverConnection);
        _actionProcessor = actionProcessor;
    }

    public void Invoke(SelectViewFileAction action)
    {
        var inDom = action.InDom;
        var outDom = action.OutDom;
        
        _actionProcessor.Process(new EnsureConsumeLicense());

        var selectorItem = _innovator.getItemInDom(inDom);
        var queryItem = _actionProcessor.Process(new GetItem(selectorItem));

        //hwf file selector property name
        var useLegacy3dViewFiles = _actionProcessor.Process(new GetUseLegacy3DViewFiles());
        Item fileToReturn;
        var hwfPropertyName = selectorItem.getProperty("hwf_file_property_name");
        // Legacy mode tries the hwf file first and uses the native SCS file only when no hwf file
        // is found. Otherwise the SCS representation is tried first.
        if (useLegacy3dViewFiles)
        {
            fileToReturn = _actionProcessor.Process(new GetHwfFile(queryItem, hwfPropertyName));
            fileToReturn ??= _actionProcessor.Process( new GetNativeFileWithScsRepresentation(queryItem));
        }
        else
        {
            fileToReturn = _actionProcessor.Process( new GetNativeFileWithScsRepresentation(queryItem));

            // When there is no native SCS file but an hwf file exists, the hwf file is returned
            // now. A conversion of the item's PRC file, if it has one, is also scheduled, so an
            // SCS file can be produced from the PRC.
            if (fileToReturn is null)
            {
                fileToReturn = _actionProcessor.Process(new GetHwfFile(queryItem, hwfPropertyName));

                if (fileToReturn is not null)
                {
                    var prcPropertyName = selectorItem.getProperty("prc_file_property_name");
                    var prcFile = _actionProcessor.Process(new GetPrcFile(queryItem, prcPropertyName));

                    if (prcFile is not null)
                    {
                        _actionProcessor.Process(new ScheduleScsConversion(prcFile));
                    }
                }
            }
        }

        if (fileToReturn is not null)
        {
            // The response is cleared before the chosen item's node is imported, so it holds only
            // that item.
            outDom.RemoveAll();
            BaseXml.ImportNode(fileToReturn.node, outDom, outDom);
        }
    }
}
