/*
 * Returns the general notification preferences item, fetched through the IOM by a fixed id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Aras.IOM;

namespace Aras.Server.Lorrelin.Notifications
{
    /// <summary>
    /// Loads one fixed LORRELIN_Preferences item by its id; any error, including not found, is thrown.
    /// </summary>
    internal sealed class GetGeneralLORRELINNotificationPreferencesHandler(IServerConnection connection) : IActionHandler<GetGeneralLORRELINNotificationPreferences, Item>
    {
        private readonly IServerConnection _connection = connection;

        public Item Invoke(GetGeneralLORRELINNotificationPreferences action)
        {
            var innovator = IomFactory.CreateInnovator(_connection);

            var item = innovator.newItem();
            // The AML string fixes type, id and action, so no input from the action reaches the
            // query.
            item.loadAML("<AML><Item type='LORRELIN_Preferences' id='860853CB7F3E44649AD4FC4F443F35A7' action='get' /></AML>");
            item = item.apply();

            if (item.isError())
            {
                throw new InnovatorServerException(item.dom);
            }

            return item;
        }
    }
}
