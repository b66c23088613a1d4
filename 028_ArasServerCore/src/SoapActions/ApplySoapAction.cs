using System.Reflection;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Autofac;
using Autofac.Core;

namespace Aras.Server.Core.SoapActions
{
    /// <summary>
    /// The SOAP and item actions registered (RegisterSoapActions, RegisterItemActions) by the names
    /// their attributes give. Callers send the names in other cases (applyaml, validateuser,
    /// getformfordisplay), so a name matches without regard to case when no name matches exactly.
    /// </summary>
    internal sealed class RegisteredActions
    {
        private readonly ILookup<string, string> _soapActions;
        private readonly ILookup<string, string> _itemActions;

        public RegisteredActions(IComponentContext context)
        {
            var keyed = context.ComponentRegistry.Registrations
                .SelectMany(registration => registration.Services.OfType<KeyedService>()
                    .Where(service => service.ServiceType == typeof(IAction) && service.ServiceKey is string)
                    .Select(service => (Name: (string)service.ServiceKey, Type: registration.Activator.LimitType)))
                .ToList();
            _soapActions = keyed.Where(action => action.Type.GetCustomAttributes<SoapActionAttribute>().Any(a => a.ActionName == action.Name))
                .Select(action => action.Name).Distinct().ToLookup(name => name, StringComparer.OrdinalIgnoreCase);
            _itemActions = keyed.Where(action => action.Type.GetCustomAttributes<ItemActionAttribute>().Any(a => a.ActionName == action.Name))
                .Select(action => action.Name).Distinct().ToLookup(name => name, StringComparer.OrdinalIgnoreCase);
        }

        public string FindSoapAction(string name) => Find(_soapActions, name);

        public string FindItemAction(string name) => Find(_itemActions, name);

        private static string Find(ILookup<string, string> actions, string name)
        {
            var names = actions[name ?? string.Empty].ToList();
            return names.Contains(name, StringComparer.Ordinal) ? name : names.FirstOrDefault();
        }

        /// <summary>
        /// Runs the action registered under the name with the request and the response: the first
        /// XmlDocument its constructor takes is the request, any other the response.
        /// </summary>
        public static void Run(ILifetimeScope scope, IActionProcessor actionProcessor, string name, XmlDocument inDom, XmlDocument outDom)
        {
            var action = scope.ResolveKeyed<IAction>(name, new ResolvedParameter(
                (parameter, _) => parameter.ParameterType == typeof(XmlDocument),
                (parameter, _) => parameter.Position == 0 ? inDom : outDom));
            actionProcessor.Process(action);
        }
    }

    /// <summary>
    /// Runs a client request's SOAP action: ApplyAML and ApplyItem (and GetItem, which the vault
    /// sends with its get of the file types) go to the AML engine, any other name to the SOAP
    /// action registered under it.
    /// </summary>
    internal sealed class ApplySoapAction : IApplySoapAction
    {
        private readonly RegisteredActions _actions;
        private readonly ILifetimeScope _scope;
        private readonly IActionProcessor _actionProcessor;
        private readonly Lazy<IApplyAml> _applyAml;
        private readonly Lazy<IApplyItem> _applyItem;

        public ApplySoapAction(RegisteredActions actions, ILifetimeScope scope, IActionProcessor actionProcessor, Lazy<IApplyAml> applyAml, Lazy<IApplyItem> applyItem)
        {
            _actions = actions;
            _scope = scope;
            _actionProcessor = actionProcessor;
            _applyAml = applyAml;
            _applyItem = applyItem;
        }

        public void Apply(string soapAction, XmlDocument requestDom, XmlDocument responseDom, bool isRootAction)
        {
            if (string.Equals(soapAction, "ApplyAML", StringComparison.OrdinalIgnoreCase))
            {
                _applyAml.Value.Apply(requestDom, responseDom);
            }
            else if (string.Equals(soapAction, "ApplyItem", StringComparison.OrdinalIgnoreCase)
                || string.Equals(soapAction, "GetItem", StringComparison.OrdinalIgnoreCase))
            {
                _applyItem.Value.ApplyItem(requestDom, responseDom);
            }
            else
            {
                RegisteredActions.Run(_scope, _actionProcessor, _actions.FindSoapAction(soapAction)
                    ?? throw new InnovatorServerException("The SOAP action '" + soapAction + "' is not supported."), requestDom, responseDom);
            }
        }
    }

    /// <summary>
    /// Applies AML: each top-level Item by its action. The actions of the engine go to its
    /// contracts (get, also for an Item without action, add, create, edit, update and merge, delete, purge, skip) and to its lock,
    /// unlock, version, copyAsNew and getxClassAndAllDescendants, a registered item action
    /// (promoteItem, getItemWhereUsed, ...) to its record, and any other to the server Method of
    /// that name. Several Items answer their results in one Result; the first fault ends the request,
    /// but an Item that finds nothing only adds nothing (its "no items" fault is the answer when
    /// no Item answers any).
    /// </summary>
    internal sealed class ApplyAmlInternal : IApplyAml, IApplyItem
    {
        private readonly RegisteredActions _actions;
        private readonly ILifetimeScope _scope;
        private readonly IActionProcessor _actionProcessor;
        private readonly IErrorLookup _errorLookup;

        public ApplyAmlInternal(RegisteredActions actions, ILifetimeScope scope, IActionProcessor actionProcessor, IErrorLookup errorLookup)
        {
            _actions = actions;
            _scope = scope;
            _actionProcessor = actionProcessor;
            _errorLookup = errorLookup;
        }

        public void Apply(XmlDocument inDom, XmlDocument outDom)
        {
            var items = inDom.SelectNodes("//Item[not(ancestor::Item)]").Cast<XmlElement>().ToList();
            if (items.Count == 1)
            {
                ApplyItem(ItemDom(items[0]), outDom);
                return;
            }

            var result = Soap.MakeBordersImplementation(outDom);
            XmlDocument noItems = null;
            foreach (var item in items)
            {
                var itemOutDom = BaseXml.CreateNewXMLDocument();
                ApplyItem(ItemDom(item), itemOutDom);
                if (Soap.HasZeroFault(itemOutDom))
                {
                    noItems ??= itemOutDom;
                    continue;
                }

                if (Soap.HasAnyFault(itemOutDom))
                {
                    BaseXml.CopyXmlDocument(outDom, itemOutDom);
                    return;
                }

                foreach (XmlNode node in Soap.GetResultNodeFromResponse(itemOutDom)?.ChildNodes.Cast<XmlNode>().ToList() ?? new List<XmlNode>())
                {
                    result.AppendChild(outDom.ImportNode(node, true));
                }
            }

            if (noItems != null && !result.HasChildNodes)
            {
                BaseXml.CopyXmlDocument(outDom, noItems);
            }
        }

        public void ApplyItem(XmlDocument inDom, XmlDocument outDom)
        {
            XmlElement requestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string action = requestItem.GetAttribute("action");
            switch (action.ToLowerInvariant())
            {
                case "":
                case "get":
                    _scope.Resolve<GetItemInternal>().GetItem(inDom, outDom, false);
                    break;
                case "add":
                    _scope.Resolve<IAddItem>().AddItem(inDom, outDom);
                    break;
                case "create":
                    _scope.Resolve<ICreateItemModule>().CreateItem(inDom, outDom);
                    break;
                case "edit":
                case "update":
                case "merge":
                    _scope.Resolve<IEditItemModule>().EditItem(inDom, new EditItemInstructions(new UpdateItemInstructions()), outDom);
                    break;
                case "delete":
                    _scope.Resolve<IDelete>().DeleteItem(inDom, outDom);
                    break;
                case "purge":
                    _scope.Resolve<IDelete>().PurgeItem(inDom, outDom, new DeleteItemInstructions { IsActionDelete = false });
                    break;
                case "skip":
                    _scope.Resolve<ISkipItemModule>().SkipItem(inDom, outDom);
                    break;
                case "lock":
                case "unlock":
                    _scope.Resolve<ItemActionsInternal>().LockItem(inDom, outDom, action.Equals("lock", StringComparison.OrdinalIgnoreCase));
                    break;
                case "version":
                    _scope.Resolve<ItemActionsInternal>().VersionItem(inDom, outDom);
                    break;
                case "copyasnew":
                    _scope.Resolve<ItemActionsInternal>().CopyAsNew(inDom, outDom);
                    break;
                case "getxclassandalldescendants":
                    _scope.Resolve<GetItemInternal>().GetItemAndAllDescendants(inDom, outDom);
                    break;
                default:
                    var itemAction = _actions.FindItemAction(action);
                    if (itemAction != null)
                    {
                        RegisteredActions.Run(_scope, _actionProcessor, itemAction, inDom, outDom);
                    }
                    else
                    {
                        _scope.Resolve<IApplyMethod>().Apply(inDom, outDom);
                    }

                    break;
            }
        }

        private static XmlDocument ItemDom(XmlElement item)
        {
            var itemDom = BaseXml.CreateNewXMLDocument();
            itemDom.AppendChild(itemDom.ImportNode(item, true));
            return itemDom;
        }
    }

    /// <summary>
    /// Handed to Soap.MakeResponseMessage with the request's SOAP action; the answer is made the
    /// same for every action name, so it changes none.
    /// </summary>
    internal sealed class SoapActionNameTransformer : ISoapActionNameTransformer
    {
    }
}
