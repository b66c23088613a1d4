/*
 * Bit flags naming queries, combinable with bitwise OR in one value; each named query is a
 * distinct power of two from 1 to 2097152.
 */
using System;

namespace Aras.Server.Client
{
    [Flags]
    internal enum QueryTypes
    {
        GetIdentityList = 1,
        GetUser = 2,
        GetLanguage = 4,
        IsFeatureTreeExpired = 8,
        GetCheckUpdateInfo = 16,
        IsLORRELINLicenseOk = 32,
        GetMessageCheckInterval = 64,
        GetLorrelinPreference = 128,
        CoreGlobalLayoutPreference = 256,
        GetMetadataInfoDates = 512,
        GetClientDisplayMode = 1024,
        GetSearchCountModeExceptions = 2048,
        GetSearchCountMode = 4096,
        GetEsSettings = 8192,
        GetFavoriteItemTypes = 16384,
        GetFavoriteSearches = 32768,
        GetFavoriteItems = 65536,
        GetServerVersion = 131072,
        GetStatistics = 262144,
        GetSearchGridEnabledEditing = 524288,
        GetFavoriteGridLayouts = 1048576,
        GetThemeColors = 2097152,
        /// <summary>
        /// 4194303 is 2^22 − 1, the OR of all 22 flags above, so All selects every query.
        /// </summary>
        All = 4194303
    }
}
