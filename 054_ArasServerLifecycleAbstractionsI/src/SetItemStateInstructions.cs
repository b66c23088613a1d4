/*
 * Record with a single boolean, LeaveNewVersionValueAsIs; instances compare equal when their flags
 * match.
 */
namespace Aras.Server.Lifecycle.Abstractions.Internal;

public record SetItemStateInstructions(bool LeaveNewVersionValueAsIs);
