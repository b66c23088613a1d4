/*
 * Applies an AML edit to one preferences item and throws InnovatorServerException if the result is
 * an error.
 */
using System;
using System.Globalization;
using System.Security;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Records the time of the digest run on one fixed LORRELIN_Preferences item.
    /// </summary>
    internal sealed class UpdateLastDigestDatePreferenceHandler : IActionHandler<UpdateLastDigestDatePreference>
    {
        public void Invoke(UpdateLastDigestDatePreference action)
        {
            var item = action.Innovator.newItem();
            // The timestamp is local server time with no offset, formatted with invariant culture,
            // and doGetItem='0' keeps the edit from returning the item.
            item.loadAML($@"<AML><Item type='LORRELIN_Preferences' id='{SecurityElement.Escape("860853CB7F3E44649AD4FC4F443F35A7")}' doGetItem='0'><last_scheduled_digest_time_date>{SecurityElement.Escape(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", DateTimeFormatInfo.InvariantInfo))}</last_scheduled_digest_time_date></Item></AML>");
            item = item.apply("edit");
            if (item.isError())
            {
                throw new InnovatorServerException(item.dom);
            }
        }
    }
}
