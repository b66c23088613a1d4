/*
 * Action record whose only input is an XML document, and it returns no result.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed record InsertToScheduledJobsTable(XmlDocument InDom) : IAction;
