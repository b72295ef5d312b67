/*
 * Parser contract for one directory site. Program calls DoesPageHaveResults, then SetStartPage,
 * then GetNextPageUrl until null, then ParseContent on each page.
 */
using System.Collections.Generic;

namespace YellowPagesCrawler
{
	public interface IWebSite
	{
		void SetMaximumResults(int max);
		int GetWorkerNumber();
		bool SetStartPage(string url, string content);
		string GetWebSiteAddress();
		string GetCountry();
		string GetNextPageUrl();
		List<AddressEntry> ParseContent(string content);
		bool DoesPageHaveResults(string content);
		bool Debug { set; }
	}
}
