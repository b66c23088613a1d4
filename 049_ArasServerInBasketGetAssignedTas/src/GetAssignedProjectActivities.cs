/*
 * Mediator request carrying a view mode, user ID, start and end date patterns and an output
 * XmlDocument, answered with a string.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetAssignedProjectActivities(
  string InBasketViewMode,
  string UserID,
  string StartDatePattern,
  string EndDatePattern,
  XmlDocument OutDom) : IAction<string>;
