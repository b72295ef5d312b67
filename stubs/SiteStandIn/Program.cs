// Stand-in for the search pages of superpages.com and www.yellowbook.com, which these machines don't
// reach. It answers as an HTTP proxy would (http_proxy=http://127.0.0.1:<port>) and serves the
// listings of a file, a line each: Category|Name|Phone|Address|City|State|Zipcode|Email|Website|Fax
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace YellowPagesCrawler
{
	public class SiteStandIn
	{
		public static void Main(string[] args)
		{
			string[][] listings = File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0).Select(l => l.Split('|')).ToArray();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://*:{0}/", args[0]));
			listener.Start();
			while( true )
			{
				HttpListenerContext context = listener.GetContext();
				string page = GetPage(context.Request.Url, listings);
				byte[] body = Encoding.UTF8.GetBytes(page ?? "Not found");
				context.Response.StatusCode = page == null ? 404 : 200;
				context.Response.ContentType = "text/html; charset=utf-8";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static string GetPage(Uri url, string[][] listings)
		{
			bool superPages = url.Host.EndsWith(".superpages.com") && url.AbsolutePath == "/listings.jsp";
			if( !superPages && url.Host != "www.yellowbook.com" )
				return null;

			NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
			string term = query[superPages ? "C" : "what"] ?? "";
			int perPage = superPages ? 15 : 10;
			int first = superPages ? Convert.ToInt32(query["PI"] ?? "0") : (Convert.ToInt32(query["page"] ?? "1") - 1) * perPage;
			List<string[]> hits = listings.Where(l => l[0].Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();
			List<string[]> shown = hits.Skip(first).Take(perPage).ToList();
			if( shown.Count == 0 )
				return superPages ? "<p>Found 0 listings in 0 categories</p>" : "<p>We couldn't find any matches</p>";

			StringBuilder page = new StringBuilder();
			page.Append(superPages ? string.Format("<div>Results {0} - {1} of {2}</div>\n", first + 1, first + shown.Count, hits.Count) : string.Format("<h1>Local Business Results ({0})</h1>\n", hits.Count));
			for( int i = 0; i < shown.Count; i++ )
			{
				string[] l = shown[i].Select(WebUtility.HtmlEncode).ToArray();
				page.Append(superPages ? GetSuperPagesListing(l, i + 1) : GetYellowBookListing(l, i + 1));
			}
			if( first + perPage < hits.Count )
			{
				string escaped = Uri.EscapeDataString(term);
				page.Append(superPages ? string.Format("<a href=\"http://{0}/listings.jsp?C={1}&amp;PI={2}\">Next</a>", url.Host, escaped, first + perPage) : string.Format("<li class=\"nextPage\"><a href=\"/yellow-pages/?what={0}&amp;page={1}\">Next</a></li>", escaped, first / perPage + 2));
			}
			return page.ToString();
		}

		// l: Category|Name|Phone|Address|City|State|Zipcode|Email|Website|Fax, HTML-encoded
		static string GetSuperPagesListing(string[] l, int n)
		{
			string name = l[8].Length > 0 ? string.Format("<a href=\"http://{0}\">{1}</a>", l[8], l[1]) : l[1];
			string s = string.Format("<span class=\"name\">{0}</span>\n<span><span class=\"list_address\"><br>{1}, {2}, {3} {4}</span></span>\n", name, l[3], l[4], l[5], l[6]);
			s += string.Format("<span class=\"phone\" ID=\"phoneVal{0}\"><br>{1}{2}</span>\n", n, l[2], l[9].Length > 0 ? "<br>" + l[9] + " (fax)" : "");
			if( l[7].Length > 0 )
				s += string.Format("<span class=\"email\" ID=\"emailVal{0}\"><br><a href=\"mailto:{1}\">{2}<img src=\"em_icon.gif\">{3}</a></span>\n", n, l[7], l[7].Split('@')[0], l[7].Split('@')[1]);
			if( l[8].Length > 0 )
				s += string.Format("<a class=\"url\" href=\"http://{0}\">http://{0}</a>\n", l[8]);
			return s;
		}

		static string GetYellowBookListing(string[] l, int n)
		{
			string s = string.Format("<div class=\"bizDetail\">\n<h2 class=\"bizName\"><a href=\"/profile/{0}\">{1}</a></h2>\n<div class=\"phoneDigits\"><span>{2}</span></div>\n", n, l[1], l[2]);
			s += string.Format("<div class=\"bizAddr\"><address><span class=\"adr\"><div>{0}</div><div>{1}, {2} {3}</div></span></address></div>\n", l[3], l[4], l[5], l[6]);
			if( l[7].Length > 0 )
				s += string.Format("<a href=\"mailto:{0}?subject=Inquiry\">Email</a>\n", l[7]);
			if( l[8].Length > 0 )
				s += string.Format("<a href=\"http://{0}\" title=\"Go to website: http://{0}\">Website</a>\n", l[8]);
			return s + "</div>\n";
		}
	}
}
