/*
 * Request returning a bool from two strings, Mode and Incoming, both stored as given with no check
 * or interpretation.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Users
{
    public sealed class ValidateUser : IAction<bool>
    {
        public ValidateUser(string mode, string incoming)
        {
            this.Mode = mode;
            this.Incoming = incoming;
        }

        public string Mode { get; }

        public string Incoming { get; }
    }
}
