/*
 * An empty IAction<Item> request record that carries no fields or data.
 */
namespace Aras.Server.Lorrelin.Abstractions.Internal.Notifications
{
    using Aras.IOM;
    using Aras.Mediator;

    public sealed record GetGeneralLORRELINNotificationPreferences : IAction<Item>
    {
    }
}
