/*
 * Request record to move items of one type, given by ids, to a target state with comments.
 */
using Aras.Mediator;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;

public sealed record PromoteItemByIdList(string Type, string[] Idlist, string ToState, string Comments)
  : IAction
{
    /// <summary>
    /// Wraps the single id in a one-element array, so both constructors fill the same Idlist.
    /// </summary>
    public PromoteItemByIdList(string type, string id, string toState, string comments)
      : this(type, [id], toState, comments) { }
}
