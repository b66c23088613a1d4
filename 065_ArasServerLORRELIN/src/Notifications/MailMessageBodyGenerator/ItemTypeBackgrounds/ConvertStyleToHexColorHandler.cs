/*
 * Turns a color style string into a "#RRGGBB" hex string by taking its first three runs of decimal
 * digits as red, green and blue.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.ItemTypeBackgrounds
{
	[ActionHandler]
	internal sealed class ConvertStyleToHexColorHandler : IActionHandler<ConvertStyleToHexColor, string>
	{
		public string Invoke(ConvertStyleToHexColor action)
		{
			// Only digit runs count, so "rgb(255, 128, 0)" yields 255, 128 and 0; any further
			// numbers, such as an alpha, are ignored.
			var matches = Regex.Matches(action.BackgroundColorStyle, @"\d+");
			if (matches.Count < 3)
			{
				return null;
			}

			string result = "#";
			int red = int.Parse(matches[0].Value, CultureInfo.InvariantCulture);
			int green = int.Parse(matches[1].Value, CultureInfo.InvariantCulture);
			int blue = int.Parse(matches[2].Value, CultureInfo.InvariantCulture);
			// Each channel is written as two uppercase hex digits, so 255, 128, 0 becomes
			// "#FF8000".
			return result +
				   red.ToString("X2", CultureInfo.InvariantCulture) +
				   green.ToString("X2", CultureInfo.InvariantCulture) +
				   blue.ToString("X2", CultureInfo.InvariantCulture);
		}
	}
}
