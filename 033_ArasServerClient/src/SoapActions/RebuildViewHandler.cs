/*
 * Handles a RebuildView action by passing its input and output DOMs unchanged to the injected
 * form's internal rebuild method.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class RebuildViewHandler : IActionHandler<RebuildView>
    {
        /// <summary>
        /// Set once by the constructor, so every invocation rebuilds the same form.
        /// </summary>
        private readonly IForm _form;

        public RebuildViewHandler(IForm form)
        {
            _form = form;
        }

        public void Invoke(RebuildView action)
        {
            _form.RebuildViewInternal(action.InDom, action.OutDom);
        }
    }
}
