/*
 * Scrapes business listings from superpages.com result pages. SetStartPage reads the first page's
 * results header to fix the entry total, capped by any maximum, and picks either a paged mode that
 * uses the Next link or a single-page mode that buffers that first page. GetNextPageUrl then hands
 * out page URLs until the total is passed, and ParseContent turns each page into AddressEntry
 * objects. SetMaximumResults must run before SetStartPage for its cap to apply.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace YellowPagesCrawler
{
	public class SuperPages : IWebSite
	{
		/// <summary>
		/// True when no Next link was found, so only the start url is fetched and ParseContent
		/// reads the buffered first page.
		/// </summary>
		private bool resultInOnePage;

		public SuperPages()
		{
		}
		
		public void SetMaximumResults(int max)
		{
			// The default of -1, or any negative value, means no cap.
			maxResults = max;
		}

		public int GetWorkerNumber()
		{
			return 25;
		}

		public bool SetStartPage(string url, string content)
		{
			content = Utility.RemoveTabsReturnChars(content);
			
			Match m = Regex.Match(content,"Results[^<>]+(?<start>\\d+)\\s+-\\s+(?<end>\\d+)\\s+of\\s+(?<total>\\d+)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
			if( !m.Success )
				return false;
			
			// For example, "Results 1 - 15 of 230" gives 230, and a maximum of 100 then lowers it
			// to 100.
			totalEntries = Convert.ToInt32(m.Groups["total"].Value );
			
			if( maxResults >= 0)
				totalEntries = totalEntries > maxResults ? maxResults : totalEntries;
			
			if( totalEntries<=0 || entriesPerPage<=1)
				return false;
			
			m = Regex.Match(content,"href=\"?(?<url>http:\\/\\/[\\w\\.]+?\\.superpages\\.com\\/listings\\.jsp[^<>]+?PI=)\\d+\"?>Next", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
			if( m.Success )
			{
				// The captured base ends in "PI=" so that GetNextPageUrl can append an offset.
				// Escaped ampersands are decoded to keep the query string usable.
				nextPageBase = m.Groups["url"].Value.Replace("&amp;","&");
				resultInOnePage = false;
			}
			else
			{	
				nextPageBase = url;
				resultInOnePage = true;
				// Kept because ParseContent swaps any content it is given for this page in
				// single-page mode.
				bufferedContent = content;
			}
			
			currentPosition = 0;
			
			return true;
		}

		public String GetWebSiteAddress()
		{
			return "superpages.com";
		}
		
		public String GetCountry()
		{
			return "USA";
		}

		public string GetNextPageUrl()
		{
			// With totalEntries 30, successive calls give offsets 0, 15 and 30, and the fourth
			// call sees 45 > 30 and returns null.
			if( currentPosition > totalEntries )
				return null;

			string str;
			if( resultInOnePage )
			{
				if( null != nextPageBase )
				{
					string r = nextPageBase;
					// Cleared so that the next call returns null and ends the crawl after one
					// page.
					nextPageBase = null;
					
					return r;
				}
				
				return null;
			}
			else
			{
				int r = currentPosition;
				currentPosition += entriesPerPage;
				str = nextPageBase + r.ToString();
			}
			
			return str;
		}

		public List<AddressEntry> ParseContent(string content)
		{
			if( resultInOnePage)
				content = bufferedContent;
			
			// Each chunk after a split holds one listing. Text before the first name span normally
			// fails both patterns and is skipped.
			string[] areas = content.Split(new string[]{"<span class=\"name\""} , StringSplitOptions.None );
			
			List<AddressEntry> list = new List<AddressEntry>();

			foreach(string c in areas)
			{
				Regex r = new Regex(">(?<name>[^<>]+)\\s*(<\\/font>)?\\s*<\\/span>\\s*<span>\\s*<span class=\"list_address\">.*?<br>(?<address_city>[^<>]+),\\s*(?<state>\\w{2})\\s+(?<zipcode>[\\d-]+)<\\/span>.*<span[^<>]+?ID=\"phoneVal\\d+\"\\s*><br>\\s*(?<phone>[\\d-() ]+)\\s*(?<possible_fax>[^\\/]*)<\\/span>(\\s*<span[^<>]+?ID=\"emailVal\\d+\"\\s*><br>[^<]*<a[^>]*>(?<emailname>[^<]+)<[^>]*em_icon.gif[^>]*>(?<emaildomain>[^<]+)<\\/a)?", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
				Match m = r.Match(c);
				if( !m.Success )
				{
					// This pattern covers names wrapped in a link, with an optional font tag.
					r = new Regex("<a[^<>]*>\\s*(<font[^<>]+>)?\\s*(?<name>[^<>]+)\\s*(<\\/font>)?\\s*<\\/a><\\/span>\\s*<span>\\s*<span class=\"list_address\">.*?<br>(?<address_city>[^<>]+),\\s*(?<state>\\w{2})\\s+(?<zipcode>[\\d-]+)<\\/span>.*<span[^<>]+?ID=\"phoneVal\\d+\"\\s*><br>\\s*(?<phone>[\\d-() ]+)\\s*(?<possible_fax>[^\\/]*)<\\/span>(\\s*<span[^<>]+?ID=\"emailVal\\d+\"\\s*><br>[^<]*<a[^>]*>(?<emailname>[^<]+)<[^>]*em_icon.gif[^>]*>(?<emaildomain>[^<]+)<\\/a)?", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
					m = r.Match(c);
				}

				if( m.Success )
				{
					//get fax
					string fax = "";
					// A fax is taken only when the text after the phone reads "<br>number (fax)".
					Match fieldMatch = Regex.Match(m.Groups["possible_fax"].Value,"<br>(?<fax>[\\d-() ]+)\\s*\\(fax\\)");
					if(fieldMatch.Success)
					{
						fax = fieldMatch.Groups["fax"].Value.Trim();
					}
					
					//get address and city
					string address = "";
					string city =  m.Groups["address_city"].Value;
					// The greedy match splits at the last comma, so "12 Main St, Suite 4,
					// Springfield" gives that city. Text with no comma stays whole as the city,
					// with an empty address.
					fieldMatch = Regex.Match(m.Groups["address_city"].Value,"(?<address>.*),(?<city>.+)");
					if(fieldMatch.Success)
					{
						address = fieldMatch.Groups["address"].Value.Trim();
						city = fieldMatch.Groups["city"].Value.Trim();
					}

					//get website
					string website = "";
					fieldMatch = Regex.Match(c,"<a class=\"url\"[^<>]*>(?<website>http:\\/\\/[\\w\\.]+)<\\/a>");
					if(fieldMatch.Success)
					{
						website = fieldMatch.Groups["website"].Value.Trim();
					}
					
					// An email is built only when both its name and domain parts are non-empty.
					list.Add(new AddressEntry( m.Groups["name"].Value.Trim(), m.Groups["phone"].Value.Trim(), address, city, m.Groups["state"].Value.Trim(), m.Groups["zipcode"].Value.Trim(), (m.Groups["emailname"].Value.Trim().Length>0 && m.Groups["emaildomain"].Value.Trim().Length>0) ? m.Groups["emailname"].Value.Trim()+"@"+m.Groups["emaildomain"].Value.Trim() : "", website, fax ));
				}
			}
			
			#region Log debug file
			
			// Writes the page and its parsed count as numbered files in the current directory when
			// fewer than a full page of entries was found.
			if( debug && list.Count<entriesPerPage )
			{
				System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.CurrentDirectory, string.Format("debug{0}.html", ++debugLogIndex)), content);
				System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.CurrentDirectory, string.Format("debug{0}.log", debugLogIndex)), list.Count.ToString() );
			}
			
			#endregion

			return list;
		}

		public bool DoesPageHaveResults(string content)
		{
			// Returns false only when the page reports "listings in 0 categories".
			return !Regex.Match(content, "listings\\s*in\\s*0\\s*categories", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase ).Success;
		}

		public bool Debug
		{
			set { debug = value; }
		}

		int totalEntries = 0;
		/// <summary>
		/// Serves both as the offset step between pages and as the debug threshold.
		/// </summary>
		int entriesPerPage = 15;
		string nextPageBase = null;
		int currentPosition = 0;
		int maxResults = -1;
		string bufferedContent = null;
		bool debug = false;
		int debugLogIndex = 0;

		public override string ToString()
		{
			return GetWebSiteAddress();
		}
	}
}
