/*
 * Mediator request carrying identities, a view mode and project numbers, answered with an
 * XmlNodeList.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetActivity2Items(
  string Identities,
  string InBasketViewMode,
  string[] ProjectNumbers) : IAction<XmlNodeList>;
