using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;

/// <summary>
/// Processes provided <see cref="AssignedActivityInfo"/>, creates related Item Xml Node and 
/// attaches it to provided <see cref="OutDom"/> Document
/// </summary>
/// <param name="AssignedActivity"><see cref="AssignedActivityInfo"/> to use for Item creation and put to <see cref="OutDom"/> Document</param>
/// <param name="Item">Item <see cref="XmlNode"/> assigned activity info is attached to. Can be null.</param>
/// <param name="Body">XmlElement for main body of aml response</param>
/// <param name="OutDom">Xml Document to add assigned activity to</param>
/// <param name="Optimized">Optimization flag</param>
public sealed record AttachAssignedActivityToXml(
    AssignedActivityInfo AssignedActivity,
    XmlNode? Item,
    XmlElement Body,
    XmlDocument OutDom,
    bool Optimized)
    : IAction;
