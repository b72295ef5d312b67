/*
 * Command-line crawler that chooses the parser whose site address ends the search URL's host and
 * fetches the start page. It then collects every page URL the parser hands out, downloads those
 * pages in parallel and prints the parsed listings as CSV. Usage and lookup errors go to standard
 * error with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace YellowPagesCrawler
{
	public class Program
	{
		public static async Task<int> Main(string[] args)
		{
			IWebSite[] sites = { new SuperPages(), new YellowBook() };
			if( args.Length == 0 )
			{
				Console.Error.WriteLine("Usage: YellowPagesCrawler <search-url> [max-results] [debug]");
				foreach( IWebSite s in sites )
					Console.Error.WriteLine("{0} ({1})", s, s.GetCountry());
				return 1;
			}

			string url = args[0];
			Uri.TryCreate(url, UriKind.Absolute, out Uri uri);
			// A URL that fails to parse leaves uri null, so no site matches. Otherwise the first
			// site whose address ends the host wins, ignoring case.
			IWebSite site = sites.FirstOrDefault(s => uri != null && uri.Host.EndsWith(s.GetWebSiteAddress(), StringComparison.OrdinalIgnoreCase));
			if( site == null )
			{
				Console.Error.WriteLine("No parser takes {0}", url);
				return 1;
			}

			// -1 means no limit, and a non-numeric argument throws FormatException.
			int max = args.Length > 1 ? Convert.ToInt32(args[1]) : -1;
			site.SetMaximumResults(max);
			site.Debug = args.Length > 2 && args[2] == "debug";

			// HttpClient takes the http_proxy setting
			HttpClient client = new HttpClient();
			string content = await client.GetStringAsync(url);
			// SetStartPage runs only when the page has results. An empty search exits with 0, not
			// as an error.
			if( !site.DoesPageHaveResults(content) || !site.SetStartPage(url, content) )
			{
				Console.Error.WriteLine("No results for {0}", url);
				return 0;
			}

			List<string> urls = new List<string>();
			for( string next = site.GetNextPageUrl(); next != null; next = site.GetNextPageUrl() )
				urls.Add(next);

			// Each download writes only its own slot, so pages keep URL order whatever order the
			// downloads finish in.
			string[] pages = new string[urls.Count];
			await Parallel.ForEachAsync(Enumerable.Range(0, urls.Count), new ParallelOptions { MaxDegreeOfParallelism = site.GetWorkerNumber() }, async (i, token) =>
			{
				pages[i] = await client.GetStringAsync(urls[i], token);
			});

			List<AddressEntry> entries = new List<AddressEntry>();
			foreach( string page in pages )
			{
				if( site.DoesPageHaveResults(page) )
					entries.AddRange(site.ParseContent(page));
			}
			// With max 5 and 15 entries, RemoveRange(5, 10) keeps the first five.
			if( max >= 0 && entries.Count > max )
				entries.RemoveRange(max, entries.Count - max);

			Console.WriteLine("Name,Phone,Address,City,State,Zipcode,Email,Website,Fax");
			foreach( AddressEntry e in entries )
			{
				string[] fields = { e.Name, e.Phone, e.Address, e.City, e.State, e.Zipcode, e.Email, e.Website, e.Fax };
				// Each field is quoted and its inner quotes are doubled, so Joe "J" becomes "Joe
				// ""J""".
				Console.WriteLine(string.Join(",", fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"")));
			}
			return 0;
		}
	}
}
