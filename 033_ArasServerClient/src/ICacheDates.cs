/*
 * Declares lookups of last-modified dates for search modes, client methods and classification
 * trees, plus metadata dates per type.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server.Client
{
    interface ICacheDates
    {
        DateTime GetLastModifiedSearchModeDate();

        List<MetaDataDate> GetItemsMetadata(string type);

        DateTime GetLastModifiedClientMethodsDate();

        DateTime GetLastModifiedXClassificationTreeDate();
    }
}
