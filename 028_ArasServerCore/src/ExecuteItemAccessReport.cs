/*
 * A server method that reloads the requested item with a get action and picks section builders for
 * it from the factory. It then runs the report generator and serialises the report into the output
 * document. A failed get throws InnovatorServerException carrying the error document.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;
using Aras.IOM;

namespace Aras.Server.Core
{
  internal class ExecuteItemAccessReport : IInternalMethod
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IItemAccessReportGenerator _reportGenerator;
    private readonly IItemAccessReportSectionBuilderFactory _reportSectionBuilderFactory;
    private readonly Innovator _innovator;

    public ExecuteItemAccessReport(
      IServerConnection serverConnection,
      IErrorLookup errorLookup,
      IItemAccessReportGenerator reportGenerator,
      IItemAccessReportSectionBuilderFactory reportSectionBuilderFactory)
    {
      _errorLookup = errorLookup;
      _reportGenerator = reportGenerator;
      _reportSectionBuilderFactory = reportSectionBuilderFactory;
      _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      // The new Item wraps the request's own DOM and node, so the get runs with the request's
      // attributes and properties as sent.
      var inputItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      var item = _innovator.newItem();
      item.dom = inDom;
      item.node = inputItem;
      item.setAction("get");
      item = item.apply();
      if (item.isError())
      {
        throw new InnovatorServerException(item.dom);
      }
      
      // Builders are chosen from the fetched item rather than the raw request, so any choice by
      // type sees the stored item.
      _reportGenerator.GenerateReport(item, _reportSectionBuilderFactory.GetItemAccessReportSectionBuildersByItem(item)).SerializeToXmlDocument(outDom);
    }
  }
}
