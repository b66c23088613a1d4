/*
 * Holds the three string values used as in-basket mode names.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.InBasket
{
    public static class InBasketModes
    {
        public const string ActiveInBasketMode = "Active";
        public const string PendingInBasketMode = "Pending";
        public const string BothInBasketMode = "Both";
    }
}
