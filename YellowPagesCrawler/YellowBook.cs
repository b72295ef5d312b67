/*
 * Turns yellowbook.com search result pages into AddressEntry records. SetStartPage reads the first
 * page and sets the shared paging state: the total count, capped by maxResults, and either a paged
 * next-page URL template or the start URL when all results fit on one page. GetNextPageUrl reads
 * that state, so SetStartPage is called first. ParseContent splits a fetched page into listing
 * blocks and pulls fields from each with regexes. DoesPageHaveResults looks for the site's
 * no-matches message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace YellowPagesCrawler
{
	/// <summary>
	/// Yellowpages parser.
	/// </summary>
	 public class YellowBook : IWebSite
	{
		
		private bool resultInOnePage;
		private int totalEntries = 0;
		private int entriesPerPage = 10;
		private int pageNumber = 0;
		private string nextPageBase = null;
		private int currentPosition = 0;
        private int maxResults = -1;
		private string bufferedContent = null;
		private bool debug = false;

		public YellowBook()
		{	
		}
		
		public bool Debug{set{debug = value;}}

		public int GetWorkerNumber() {return 25;}
        public void SetMaximumResults(int max) { maxResults = max; }
		
		public bool SetStartPage(string url, string content)
		{
			// remove whitespace
			content = Utility.RemoveTabsReturnChars(content);
			// find total record count
			Match matchEntry = Regex.Match(content, @"Local\s(Business)?\s*Results(<\/span>)?\s*\((?<total>\d+)\)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            // Without the count, false is returned before any paging state is touched.
            if (!matchEntry.Success)
                return false;

			totalEntries = Convert.ToInt32(matchEntry.Groups["total"].Value);

            // A negative maxResults means no cap; total 120 with max 50 gives 50, and max 0 makes
            // the check below return false.
            if (maxResults >= 0)
                totalEntries = totalEntries > maxResults ? maxResults : totalEntries;

			// check total count
			if (totalEntries <= 0 || entriesPerPage <= 1)
				return false;

			// get next page base (single list or result of spliting)
			matchEntry = Regex.Match(content, @"class=""nextPage"">\s*<a[^<>]*href=""(?<url>[^<>]+page=\d+)""", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			if (matchEntry.Success)
			{
				// The matched href has no host, so the site host is put in front and the &amp;
				// entity is turned back into &.
				nextPageBase = string.Format("http://{0}{1}", GetWebSiteAddress(), 
				                             matchEntry.Groups["url"].Value.Replace("&amp;", "&"));
				resultInOnePage = false;
			}
			else 
			{
				// if no next page item, check whether all results are listed on one page
				if (Regex.IsMatch(url, @"^http:\/\/"))
				{
					// In one-page mode the start URL is kept and its content buffered, so the
					// listings come from that same page.
					nextPageBase = url;
					resultInOnePage = true;
					bufferedContent = content;
				}
			}
			
			// reset pos count, only we have next page or cached page
			currentPosition = 0;
			// The first paged URL asks for page=1.
			pageNumber = 1;
			return true;
		}

		public string GetNextPageUrl()
		{
			string strReturn;
			// With totalEntries 20 and 10 per page, calls give page 1 (position 10), page 2 (20),
			// then page 3 since 20 is not above 20 (30), then null.
			if (currentPosition > totalEntries)
				return null;

			// In one-page mode the stored URL is handed out once and cleared, so the next call
			// returns null.
			if (resultInOnePage && null != nextPageBase)
			{
				strReturn = nextPageBase;
				nextPageBase = null;
			}
			else if (resultInOnePage)
				return null;
			else
			{
				currentPosition += entriesPerPage;
				// Every page=N in the template is rewritten to the current page number.
				strReturn = Regex.Replace(nextPageBase, @"page=\d+", 
				                          string.Format("page={0}", pageNumber));
				++pageNumber;
			}
			
			return strReturn;
		}
		
	
		public List<AddressEntry> ParseContent(string content)
		{
			List<AddressEntry> list = new List<AddressEntry>();
			string strContent = Utility.DecodeToVisible(content);
			
			// The piece before the first listing div holds no bizName link, so the loop skips it.
			string[] blocks = strContent.Split (new string[1]{"<div class=\"bizDetail\">"}, StringSplitOptions.None);

			foreach (string block in blocks)
			{
				string name = "";
				Match matchEntry = Regex.Match(block, @"class=""bizName"">\s*<a[^<>]+>(?<name>[^<>]+)<\/a", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				// A block with no name yields no entry, while a missing field further down leaves
				// that field empty.
				if (!matchEntry.Success)
					continue;
				
				name = matchEntry.Groups["name"].Value.Trim();
				
				string phone = "";
				// The phone group takes only digits, spaces, parentheses and hyphens, so other
				// text ends the match.
				matchEntry = Regex.Match(block, @"class=""phoneDigits"">\s*<(a|span)[^<>]*>\s*(?<phone>[\d \(\)-]+)<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				if (matchEntry.Success)
				{
					phone = matchEntry.Groups["phone"].Value.Trim();
				}
				
				string address = "";
				string city = "";
				string state = "";
				string zipcode = "";
				// Two address layouts are tried, the div-wrapped one first and then one with a
				// span before a br. If neither matches, all four fields stay empty.
				matchEntry = Regex.Match(block, @"class=""bizAddr"">\s*<address>\s*<span[^<>]+>\s*<div>\s*(?<address>[^<>]*)<\/div><div>(?<city>[^<>,]+)\s*,\s*(?<state>[\w]+)\s*(?<zipcode>[\d-]+)\s*<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				if (!matchEntry.Success)
				{
					matchEntry = Regex.Match(block, @"class=""bizAddr"">\s*<address>\s*<span[^<>]+>\s*(?<address>[^<>]*)\s*<span[^<>]*>[^<>]*<\/span>\s*<br\s*\/>\s*(?<city>[^<>,]+)\s*,\s*(?<state>[\w]+)\s*(?<zipcode>[\d-]+)\s*<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				}
				if (matchEntry.Success)
				{
					address = matchEntry.Groups["address"].Value.Trim();
					city	= matchEntry.Groups["city"].Value.Trim();
					state	= matchEntry.Groups["state"].Value.Trim();
					zipcode = matchEntry.Groups["zipcode"].Value.Trim();
				}

				string email = string.Empty;
				// The address stops at the '?' of the mailto query, and the link text must be
				// "Email".
				matchEntry = Regex.Match(block, @"<a\s+href=""mailto:(?<email>[^<>:@]+@[\w-]+\.[^<>\?]+)\?[^<>]+>Email<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				if (matchEntry.Success)
					email = matchEntry.Groups["email"].Value.Trim();
					
				string website = string.Empty;
				matchEntry = Regex.Match(block, @"Go to website: http:\/\/(?<website>[^<>""]+)"">[^<>]+<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
				if (matchEntry.Success)
					website = matchEntry.Groups["website"].Value.Trim();

				list.Add(new AddressEntry(name, phone, address, city, state, zipcode, email, website, ""));
			}
			
			return list;
		}
		
		public bool DoesPageHaveResults(string content)
		{
			// An empty page counts as having no results.
			if (string.Empty == content)
				return false;
			
			Match matchEntry = Regex.Match(content, @"We couldn't find any matches", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			return !matchEntry.Success;
		}

		public string GetWebSiteAddress()
		{
			return "www.yellowbook.com";
		}

		public string GetCountry()
		{
			return "USA";
		}
		
		public override string ToString()
		{
			return GetWebSiteAddress();
		}
	}
}
