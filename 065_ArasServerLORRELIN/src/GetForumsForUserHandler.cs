/*
 * Lists the forums of one user. The user comes from the request item's id property or, when that
 * is empty, from the logged-on user.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.LorrelinManager;
using Aras.Server.Lorrelin.LorrelinManager.ForumsForUser;

namespace Aras.Server.LORRELIN
{
	internal sealed class GetForumsForUserHandler : IActionHandler<GetForumsForUserAction>
	{
		private readonly IErrorLookup _errorLookup;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly IActionProcessor _actionProcessor;

		public GetForumsForUserHandler(IErrorLookup errorLookup, ILogonUserInfo logonUserInfo, IActionProcessor actionProcessor)
		{
			_errorLookup = errorLookup;
			_logonUserInfo = logonUserInfo;
			_actionProcessor = actionProcessor;
		}

		public void Invoke(GetForumsForUserAction action)
		{
			// A license is consumed through the action processor before any request data is read.
			_actionProcessor.Process(new EnsureConsumeLicense());

			XmlDocument inputDom = action.InDom;
			XmlDocument outDom = action.OutDom;

			XmlElement requestItem = Soap.GetNotNullRequestItem(inputDom, _errorLookup);
			string userId = requestItem.GetItemProperty("id");

			if (string.IsNullOrEmpty(userId)) {
				userId = _logonUserInfo.ArasUserId;
			}

			// CollectForumsForUser builds the result document.
			var result = _actionProcessor.Process(new CollectForumsForUser(userId));

			// The output is cleared, then that result's root element is imported into it.
			outDom.RemoveAll();
			BaseXml.ImportNode(result.DocumentElement, outDom, outDom);
		}
	}
}
