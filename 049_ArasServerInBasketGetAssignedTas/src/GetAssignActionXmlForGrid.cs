/*
 * Immutable request record that carries workflow project fields, a part number and an assignment
 * Item; its result type is StringBuilder.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal
{
  internal sealed record GetAssignActionXmlForGrid(string WfProj, string WfProjType,
    string WfProjId, string PartNumber, Aras.IOM.Item ActAssign) : Mediator.IAction<System.Text.StringBuilder>;
}
