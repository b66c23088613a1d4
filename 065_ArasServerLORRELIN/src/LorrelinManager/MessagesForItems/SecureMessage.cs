/*
 * Lists the SecureMessage properties requested by message queries. GetMessagesForVersionHandler
 * joins them with commas into the select attribute, so a name added here is requested on every
 * such query.
 */
namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal static class SecureMessage
    {
        public static string[] Properties = new string[]
        {
            "id",
            "thread_id",
            "disabled_on",
            "disabled_by_id",
            "created_on",
            "created_on_tick",
            "created_by_id(login_name)",
            "comments",
            "classification",
            "item_major_rev",
            "item_version",
            "item_state",
            "item_keyed_name",
            "item_type_id",
            "item_type_name",
            "item_id",
            "item_config_id",
            "modified_on"
        };
    }
}
