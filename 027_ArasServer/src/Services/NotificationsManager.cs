/*
 * Creates and deletes Message items by building AML text and running the create or delete module
 * while the Administrators identity is granted, so the operation runs with that identity whoever
 * the caller is. The grant is scoped by the using block and ends when the call returns or throws.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Services;

internal class NotificationsManager : INotificationsManager
{
    private readonly ICreateItemModule _createModule;
    private readonly IDelete _deleteModule;
    private readonly ISecurityPermissions _permissionsModule;

    public NotificationsManager(
        ICreateItemModule createModule,
        IDelete deleteModule,
        ISecurityPermissions permissionsModule)
    {
        _createModule = createModule;
        _deleteModule = deleteModule;
        _permissionsModule = permissionsModule;
    }

    public void CreateNotification(NotificationMessageProperties properties)
    {
        var xmlNotification = GetXmlToCreateNotification(properties);
        var amlNotification = BaseXml.CreateNewXMLDocument(xmlNotification);
        
        using (_permissionsModule.GrantIdentity(SysIdentities.Administrators))
        {
            _createModule.CreateItem(amlNotification, BaseXml.CreateNewXMLDocument());
        }
    }

    public void DeleteNotifications(string searchCriteria)
    {
        var amlNotification = GetXmlToDeleteNotifications(searchCriteria);
        var amlDeleteNotification = BaseXml.CreateNewXMLDocument(amlNotification);
        
        using (_permissionsModule.GrantIdentity(SysIdentities.Administrators))
        {
            _deleteModule.DeleteItem(amlDeleteNotification, BaseXml.CreateNewXMLDocument());
        }
    }

    private static string GetXmlToCreateNotification(NotificationMessageProperties properties)
    {
        // The expiration_date element is left out entirely when no date is given, rather than sent
        // empty.
        var expirationDate = !string.IsNullOrEmpty(properties.ExpirationDate)
                                 ? $"\r\n\t\t\t\t<expiration_date>{properties.ExpirationDate}</expiration_date>"
                                 : string.Empty;

        // Enums are written by name through ToString, booleans as 1 or 0, and TargetId fills both
        // the keyed_name attribute and the element text.
        return
            $@"<Item type='Message'>
				<acknowledge>{properties.Acknowledge}</acknowledge>{expirationDate}
				<is_standard_template>{(properties.IsStandardTemplate ? 1 : 0)}</is_standard_template>
				<ok_button_label>{properties.OkButtonLabel}</ok_button_label>
				<priority>{properties.Priority}</priority>
				<show_ok_button>{(properties.ShowOkButton ? 1 : 0)}</show_ok_button>
				<target keyed_name='{properties.TargetId}'>{properties.TargetId}</target>
				<text>{properties.Text}</text>
				<title>{properties.Title}</title>
				<type>{properties.Type}</type>
			</Item>";
    }

    private static string GetXmlToDeleteNotifications(string searchCriteria)
    {
        // The criteria go into a double-quoted where attribute, so they can use single-quoted
        // literals such as those built by ExternalUserNotificationService.
        return $@"<Item type='Message' where=""{searchCriteria}""></Item>";
    }
}
