/*
 * Acts as the server-side entry point of the public API. It builds a controller factory over a
 * wrapped Innovator connection, an exception module and a content-type cache, picks an action
 * controller by the request item's action and passes it the item. Main turns the input DOM into an
 * item, then writes either the error DOM or each result item into the SOAP body of outDom.
 */
using System;
using System.Xml;

namespace Aras.CMF.PublicAPI
{
  using Aras.IOM;
  using Aras.Server.Core;
  public class CMFPublicAPIController : IInternalMethod
  {
    private readonly IControllerFactory _controllerFactory;
    private readonly IServerConnection _serverConnection;
    /// <summary>
    /// As the server makes it for the public API's Methods (type Internal, naming this class), with
    /// the request's connection and services.
    /// </summary>
    public CMFPublicAPIController(IServerConnection serverConnection, Server.Core.Abstractions.Internal.IErrorLookup errorLookup, Server.Core.Abstractions.Internal.IGuidModule guidModule,
      IDatabase database, ICache cache, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
    {
      _serverConnection = serverConnection;
      InnovatorWrapper wrappedInnovator = new InnovatorWrapper(new Innovator(serverConnection));
      _controllerFactory = new ControllerFactory(wrappedInnovator, new ExceptionModule(wrappedInnovator, errorLookup), guidModule,
        new ContentTypeCache(database, cache, cacheItemType, cacheProperties), cacheItemType);
    }
    /// <summary>
    /// Uses the given factory as it is; the innovator and call context are ignored. This
    /// constructor and the next leave _serverConnection unset, while Main reads it.
    /// </summary>
    public CMFPublicAPIController(Innovator innovator, CallContext callContext, IControllerFactory controllerFactory)
    {
      _controllerFactory = controllerFactory;
    }
    /// <summary>
    /// Resolves the same services as the first constructor from the call context. A null innovator
    /// or call context throws ArgumentNullException.
    /// </summary>
    public CMFPublicAPIController(Innovator innovator, CallContext callContext)
    {
      if (innovator == null)
      {
        throw new ArgumentNullException(nameof(innovator));
      }
      if (callContext == null)
      {
        throw new ArgumentNullException(nameof(callContext));
      }

      InnovatorWrapper wrappedInnovator = new InnovatorWrapper(innovator);
      
      _controllerFactory = new ControllerFactory(
        wrappedInnovator, 
        new ExceptionModule(wrappedInnovator, callContext.GetService<Server.Core.Abstractions.Internal.IErrorLookup>()), 
        callContext.GetService<Server.Core.Abstractions.Internal.IGuidModule>(), 
        new ContentTypeCache(
          callContext.GetService<IDatabase>(), 
          callContext.GetService<ICache>(), 
          callContext.GetService<ICacheItemType>(), 
          callContext.GetService<ICacheProperties>()
        ),
        callContext.GetService<ICacheItemType>());
    }
    /// <summary>
    /// Dispatches by the item's action name through the factory. A null item returns null without
    /// any call.
    /// </summary>
    public Item ProcessAction(Item item)
    {
      if (item != null)
      {
        string action = item.getAction();
        IActionController controller = _controllerFactory.GetController(action);
        return controller.ProcessAction(item);
      }
      return null;
    }
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      Item result = ProcessAction(new Innovator(_serverConnection).getItemInDom(inDom));
      // An error result replaces outDom entirely with the error document.
      if (result != null && result.isError())
      {
        outDom.LoadXml(result.dom.OuterXml);
        return;
      }
      XmlNode resultNode = Soap.MakeBordersImplementation(outDom);
      // A null result runs zero iterations and leaves an empty SOAP body.
      for (int i = 0; i < (result?.getItemCount() ?? 0); i++)
      {
        resultNode.AppendChild(outDom.ImportNode(result.getItemByIndex(i).node, true));
      }
    }
  }
}
