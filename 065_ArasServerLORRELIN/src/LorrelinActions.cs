/*
 * Declares immutable action records for the Aras.Mediator types. Records implementing IAction<T>
 * declare T as their result type; the others declare none. Being records, two actions with equal
 * fields compare equal. The cache interface exposes only ClearCache.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record CreateConversionTask(string RuleId, string FileId, string FileType) : IAction;
internal sealed record UpdateConversionTask(string TaskId, string UserData) : IAction;
internal sealed record GetAliasIdentityFromVisibilityFilter(string SourceId) : IAction<IEnumerable<string>>;
internal sealed record GetFileFromItem(Item Item, string PropertyName, string Extension) : IAction<Item>;
internal sealed record GetItemId(Item Item) : IAction<string>;
internal sealed record ResolveTargetedUsersAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
internal sealed record SecureMessageOnBeforeGetAction(XmlDocument InDom) : IAction;

/// <summary>The caching licence manager, whose cache can be emptied.</summary>
internal interface ILorrelinLicenseManagerWithCache
{
    void ClearCache();
}
