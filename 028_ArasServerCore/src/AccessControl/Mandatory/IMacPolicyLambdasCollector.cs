/*
 * Builds a predicate from a Mac policy and an item type; the predicate takes two
 * ItemWithProperties values and returns a bool.
 */
using System;
using Aras.Server.Core.AccessControl.Cache;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMacPolicyLambdasCollector
    {
        Func<ItemWithProperties, ItemWithProperties, bool> CreateLambdaByMacPolicy(MacPolicy macPolicy, ItemTypeInfo itemTypeInfo);
    }
}
