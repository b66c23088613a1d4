using System;
using System.Text;

namespace Aras.Server.Core.Utils
{
	/// <summary>Writes an exception and its inner exceptions out as text for the logs.</summary>
	public static class IomeExceptionFormatter
	{
		/// <summary>Each exception's type, message and stack trace, headed by where it was caught.</summary>
		public static string Format(Exception exception, string source, string module)
		{
			var text = new StringBuilder().Append(module).Append(": ").Append(source).AppendLine();
			for (var ex = exception; ex != null; ex = ex.InnerException)
			{
				text.Append(ex.GetType().FullName).Append(": ").AppendLine(ex.Message).AppendLine(ex.StackTrace);
			}

			return text.ToString();
		}
	}
}
