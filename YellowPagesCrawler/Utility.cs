/*
 * String helpers: one strips tabs and line breaks, the other decodes HTML entities, so &amp;
 * becomes &.
 */
using System.Net;

namespace YellowPagesCrawler
{
	public static class Utility
	{
		public static string RemoveTabsReturnChars(string text)
		{
			return text.Replace("\t", "").Replace("\r", "").Replace("\n", "");
		}

		public static string DecodeToVisible(string text)
		{
			return WebUtility.HtmlDecode(text);
		}
	}
}
