/*
 * Mutable record of an identity list's ID, its text and its last activity time.
 */
using System;

namespace Aras.Server.Core.Application.IdentityList
{
    internal class IdentityListInfo
    {
        internal string IdentityListId { get; set; }

        internal DateTime LastActivityTime { get; set; }

        internal string IdentityList { get; set; }
    }
}
