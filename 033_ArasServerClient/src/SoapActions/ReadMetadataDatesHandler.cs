/*
 * Turns rows of (date, type id) into XML: each row becomes an element named by the second column,
 * with the first column's date as its text in invariant compact form, appended under the action's
 * root element.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Client.SoapActions;

internal sealed class ReadMetadataDatesHandler : IActionHandler<ReadMetadataDates>
{
    public void Invoke(ReadMetadataDates action)
    {
        IInnovatorDataSet rows = action.DataSet;

        // An empty result adds nothing; otherwise rows are read until Eof, with MoveNext at the
        // end of each pass.
        if (rows.RowsNumber != 0)
        {
            while (!rows.Eof)
            {
                DateTime? reloaded = Conversions.ToDate(rows[0, null]);
                string typeID = rows[1]?.ToString();
                XmlElement row = action.OutDom.CreateElement(typeID);

                // A row without a date still gets an empty element, so its type id is reported
                // either way.
                if (reloaded.HasValue)
                {
                    row.InnerText = reloaded.Value.ToString("yyyyMMddTHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                }

                action.RootElement.AppendChild(row);

                rows.MoveNext();
            }
        }
    }
}
