/*
 * Declares three immutable request records, each implementing IAction<T>, so the type argument
 * fixes the result that whatever handles that record must return.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.Feeds.BoardFeed;

internal sealed record GetFileSelectors(
  int? Depth,
  bool IgnoreDepth,
  XmlNode Feed) : IAction<Collection<FileselectorItem>>;

internal sealed record HandleReference(
  Dictionary<string, XmlNode> ItemList,
  string Reference,
  bool IsReferenceThis) : IAction<IEnumerable<XmlNode>>;

/// <summary>
/// Its positional properties give record value equality over references, so two instances match
/// only when they hold the same accessor, cache and dictionary objects.
/// </summary>
internal sealed record Execute(
  IGetItem GetItem,
  IApplyItem ApplyItem,
  XmlNode Feed,
  Dictionary<string, XmlNode> ItemList,
  bool IsDiscussionFeed,
  FeedTemplateCache FeedTemplateCache) : IAction<XmlDocument>;
