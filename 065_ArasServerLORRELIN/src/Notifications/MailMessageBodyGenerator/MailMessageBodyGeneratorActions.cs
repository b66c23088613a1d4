/*
 * Mediator request records: each IAction type argument names the reply, a dictionary of Item
 * objects or a single property value as a string.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;

internal sealed record GetItemTypeItems(IEnumerable<string> ItemIds) : IAction<Dictionary<string, Item>>;
internal sealed record GetItemProperty(string ItemType, string ItemId, string ItemProperty) : IAction<string>;
