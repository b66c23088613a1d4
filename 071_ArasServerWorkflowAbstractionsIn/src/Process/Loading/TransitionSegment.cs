/*
 * Holds one point of a transition's path; unlike the X and Y of TransitionInfo, these are strings,
 * not objects.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading
{
    public sealed class TransitionSegment
    {
        public TransitionSegment(string x, string y)
        {
            this.X = x;
            this.Y = y;
        }

        public string X {
            get; 
        }

        public string Y {
            get; 
        }
    }
}
