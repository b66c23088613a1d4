/*
 * Mediator action carrying one activity element, its assignee element, date patterns, a locale and
 * project properties; its handler answers with a StringBuilder.
 */
using System;
using System.Text;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record GetAssignProjectActivitiesXmlForGrid(
	XmlElement ActivityNd,
	XmlElement AssignedToNd,
	string StartDatePattern,
	string EndDatePattern,
	string CurrentLocale,
	Array ProjectPropsArray)
	: IAction<StringBuilder>;
