/*
 * Wraps a dictionary from string keys to IOM Item objects as an IAction whose result is a
 * string-to-string dictionary; record equality compares that dictionary by reference.
 */
using System.Collections.Generic;

using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.ItemTypeBackgrounds;

internal sealed record GetItemTypeBackgrounds(Dictionary<string, Item> ItemTypeItems) : IAction<Dictionary<string, string>>;
