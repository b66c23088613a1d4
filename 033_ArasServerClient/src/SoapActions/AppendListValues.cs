/*
 * Record carrying two string builders and a property as a mediator action.
 */
using System.Text;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions;

/// <summary>
/// Record equality compares builder references, not their text; appends stay visible to every
/// holder.
/// </summary>
internal sealed record AppendListValues(StringBuilder Lists, StringBuilder ListsXML, PropertyInfo Prop) : Aras.Mediator.IAction;
