/*
 * Builds the XML description of a workflow process diagram in one StringBuilder. The constructor
 * writes the opening Process element, with fixed drawing attributes, and a Menu element. Callers
 * then append one Node per activity and one Transition per path. Build closes the root and returns
 * the text. Build adds the closing tag on every call, so it is called once, after all the appends.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading;
using System.Text;

namespace Aras.Server.Workflow.Process.Loading
{
    internal sealed class LoadProcessXmlDocumentBuilder : ILoadProcessDocumentBuilder
    {
        /// <summary>
        /// Holds the document built so far. Every Append method writes straight into it, so the
        /// output order is the call order.
        /// </summary>
        private readonly StringBuilder _sXml;

        public LoadProcessXmlDocumentBuilder()
        {
            _sXml = new StringBuilder("<Process nodeSize='25' nodeBgColor='#ffffff' nodeNameColor='#0000ff' nodeLabel1Color='#808080' nodeLabel2Color='#808080' nodeNameFont='Arial-9' nodeLabel1Font='Arial-9' nodeLabel2Font='Arial-8' transitionLineColor='#000000' transitionNameColor='#000000' transitionNameFont='Arial-8'><Menu default='no'/>");
        }


        public void AppendActivity(ActivityInfo activity)
        {
            _sXml.Append("<Node id='");
            _sXml.Append(activity.Id);
            _sXml.Append("' name='");

            // The label is shown when present; the name is used only when the label is null.
            string name = activity.Label ?? activity.Name;

            // Text values go through EscapeXml because the attribute values are delimited by
            // single quotes.
            _sXml.Append(name.EscapeXml());
            _sXml.Append("' x='");
            _sXml.Append(activity.X);
            _sXml.Append("' y='");
            _sXml.Append(activity.Y);

            _sXml.Append("' imgSrc='");
            _sXml.Append(activity.Icon.EscapeXml());


            _sXml.Append("' bgColor='");

            // Active nodes get a yellow background with blue name and label text. Otherwise the
            // background is white, with a grey name for closed nodes and a black name for all
            // others.
            if (activity.IsActive)
            {
                // Each branch ends with the closing quote of its last attribute, and the '>'
                // appended next closes the Node start tag.
                _sXml.Append("#eeee00' nameColor='#0000fF' label2Color='#0000ff'");
            }
            else
            {
                if (activity.IsClosed)
                {
                    _sXml.Append("#ffffff' nameColor='#888888'");
                }
                else
                {
                    _sXml.Append("#ffffff' nameColor='#000000'");
                }
            }

            // Activity details are written as userdata key/value children, and the id is repeated
            // there.
            _sXml.Append("><userdata key='id' value='");
            _sXml.Append(activity.Id);
            _sXml.Append("'/>");

            _sXml.Append("<userdata key='message' value='");
            _sXml.Append(activity.Message.EscapeXml());
            _sXml.Append("'/>");

            _sXml.Append("<userdata key='priority' value='");
            _sXml.Append(activity.Priority.EscapeXml());
            _sXml.Append("'/>");

            _sXml.Append("<userdata key='state' value='");
            _sXml.Append(activity.State.EscapeXml());
            _sXml.Append("'/>");

            _sXml.Append("<userdata key='adate' value='");
            _sXml.Append(activity.ADate.EscapeXml());
            _sXml.Append("'/>");

            _sXml.Append("<userdata key='cdate' value='");
            _sXml.Append(activity.CDate.EscapeXml());
            _sXml.Append("'/></Node>");
        }

        public void AppendTransition(TransitionInfo transition)
        {
            _sXml.Append("<Transition ");

            // sourceNode and destinationNode carry activity ids, the same values written as Node
            // ids, which links each edge to its nodes.
            _sXml.Append("sourceNode='");
            _sXml.Append(transition.FromActivity);

            _sXml.Append("' destinationNode='");
            _sXml.Append(transition.ToActivity);

            _sXml.Append("' name='");
            _sXml.Append(transition.ActName.EscapeXml());
            _sXml.Append("' nameX='");
            _sXml.Append(transition.X);

            _sXml.Append("' nameY='");
            _sXml.Append(transition.Y);

            _sXml.Append("'>");
            // Writes one Segment child per parsed point, in stored order. A transition with no
            // segments still gets its userdata children.
            foreach (var segment in transition.Segments)
            {
                _sXml.Append("<Segment x='");
                _sXml.Append(segment.X);

                _sXml.Append("' y='");
                _sXml.Append(segment.Y);
                _sXml.Append("'/>");
            }

            _sXml.Append("<userdata key='exitid' value='");
            _sXml.Append(transition.ExitId);
            _sXml.Append("'/>");
            _sXml.Append("<userdata key='authentication' value='");
            _sXml.Append(transition.Authentication.EscapeXml());
            _sXml.Append("'/></Transition>");
        }

        public string Build()
        {
            // Appending the root close here means any later Append call would write after the end
            // of the document.
            _sXml.Append("</Process>");
            return _sXml.ToString();
        }
    }
}
