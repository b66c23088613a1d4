using System;

namespace Aras.CMF.PublicAPI
{
  using Aras.IOM;
  using Aras.Server.Core;
  /// <summary>
  /// Entry point that sends an item to the controller for its action name.
  /// </summary>
  public class CMFPublicAPIController
  {
    private readonly IControllerFactory _controllerFactory;
    /// <summary>
    /// This overload stores the factory only and does not check innovator or callContext.
    /// </summary>
    public CMFPublicAPIController(Innovator innovator, CallContext callContext, IControllerFactory controllerFactory)
    {
      _controllerFactory = controllerFactory;
    }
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

      // The same wrapped innovator goes to the exception module and the factory so both work in
      // one session.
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
    public Item ProcessAction(Item item)
    {
      if (item != null)
      {
        string action = item.getAction();
        IActionController controller = _controllerFactory.GetController(action);
        return controller.ProcessAction(item);
      }
      // A null item gives null, not an exception.
      return null;
    }
  }
}
