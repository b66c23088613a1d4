using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Aras.QueryBuilder.Formatters.Converters
{
	internal static class PatternToListStringConverter
	{
		internal const string NotSupportedPattern = "NotSupportedPattern";
		internal static List<string> Convert(string referencePathPattern)
		{
			int openParentheseIndex = referencePathPattern.IndexOf('(');
			int closingParentheseIndex = referencePathPattern.IndexOf(')');
			int openBracketIndex = referencePathPattern.IndexOf('{');
			int closingBracketIndex = referencePathPattern.IndexOf('}');

			if (openParentheseIndex == -1 ||
				closingParentheseIndex == -1 ||
				openBracketIndex == -1 ||
				closingBracketIndex == -1)
			{
#if NET35
				return new List<string> { referencePathPattern };
#else
				return [referencePathPattern];
#endif
			}

			string repeatedPath = referencePathPattern.Substring(openParentheseIndex + 1,
				closingParentheseIndex - openParentheseIndex - 1);
			string times = referencePathPattern.Substring(openBracketIndex + 1,
				closingBracketIndex - openBracketIndex - 1);

			if (!times.Contains(','))
			{
				return ConvertWithExactlyTimesAppears(referencePathPattern, times, repeatedPath);
			}
			else
			{
				return ConvertWithRangeTimesAppears(referencePathPattern, times, repeatedPath);
			}
		}

		private static List<string> ConvertWithExactlyTimesAppears(string referencePathPattern, string times, string repeatedPath)
		{
			int timesInt;

			if (!TryParseToIntWithCheck(times, out timesInt))
			{
				return NotSupportedPatternResult;
			}

			string resultString = ReplaceByString(referencePathPattern, repeatedPath, timesInt, '{' + times + '}');

			if (IsContainsTheSecondMatch(resultString))
			{
				return NotSupportedPatternResult;
			}
			
#if NET35
			return new List<string> { resultString };
#else
			return [resultString];
#endif
		}

		private static List<string> ConvertWithRangeTimesAppears(string referencePathPattern, string times, string repeatedPath)
		{
			string[] timesStrings = times.Split(',');

			int timesIntFirst;
			int timesIntSecond;

			if (timesStrings.Length != 2 || !TryParseToIntWithCheck(timesStrings[0], out timesIntFirst) || !TryParseToIntWithCheck(timesStrings[1], out timesIntSecond))
			{
				return NotSupportedPatternResult;
			}
			
#if NET35
			List<string> result = new List<string>();
#else
			List<string> result = [];
#endif
			for (int i = 0; i < timesIntSecond - timesIntFirst + 1; i++)
			{
				// We skip braches part by { } while replacing
				string resultString = ReplaceByString(referencePathPattern, repeatedPath, timesIntFirst + i, '{' + times + '}');

				if (IsContainsTheSecondMatch(resultString))
				{
					return NotSupportedPatternResult;
				}

				result.Add(resultString);
			}

			return result;
		}

		private static string ReplaceByString(string referencePathPattern, string repeatedPath, int timesInt, string toReplaceWithTimes)
		{
			return referencePathPattern
				.Replace(toReplaceWithTimes, string.Empty)
				.Replace('(' + repeatedPath + ')', Repeat(repeatedPath, timesInt));
		}

		private static readonly List<string> NotSupportedPatternResult =
#if NET35
			new List<string> { NotSupportedPattern };
#else
			[NotSupportedPattern];
#endif
		
		private static bool TryParseToIntWithCheck(string times, out int timesInt)
		{
			return int.TryParse(times, out timesInt) && timesInt >= 0;
		}

		private static string Repeat(string str, int count)
		{
#if NETFRAMEWORK
			return string.Join(string.Empty, Enumerable.Repeat(str, count).ToArray());
#else
			return string.Join(string.Empty, Enumerable.Repeat(str, count));
#endif
		}
		
		private static bool IsContainsTheSecondMatch(string resultString)
		{
			return resultString.IndexOfAny("{}()".ToCharArray()) != -1;
		}
	}
}
