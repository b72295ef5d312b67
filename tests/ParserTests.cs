using System.Collections.Generic;
using System.IO;
using Xunit;

namespace YellowPagesCrawler
{
	public class ParserTests
	{
		/// <summary>
		/// The first listing has a comma inside its street, a fax, an email split by an image and a
		/// website. The second has its name inside a link and none of the optional fields.
		/// </summary>
		const string SuperPagesListings = "<span class=\"name\">Acme Plumbing</span>\n<span><span class=\"list_address\"><br>12 Main St, Suite 4, Dallas, TX 75201</span></span>\n<span class=\"phone\" ID=\"phoneVal1\"><br>(214) 555-0101<br>(214) 555-0102 (fax)</span>\n<span class=\"email\" ID=\"emailVal1\"><br><a href=\"mailto:x\">info<img src=\"em_icon.gif\">acme.com</a></span>\n<a class=\"url\" href=\"http://www.acme.com\">http://www.acme.com</a>\n"
			+ "<span class=\"name\"><a href=\"http://www.bolt.com\">Bolt Pipes</a></span>\n<span><span class=\"list_address\"><br>5 Oak Ave, Plano, TX 75023</span></span>\n<span class=\"phone\" ID=\"phoneVal2\"><br>(972) 555-0100</span>\n";
		const string SuperPagesUrl = "http://www.superpages.com/listings.jsp?C=plumbers";
		/// <summary>
		/// The header claims 40 results, which at 15 a page gives the three page URLs the first
		/// test expects.
		/// </summary>
		const string SuperPagesPage = "<div>Results 1 - 15 of 40</div>" + SuperPagesListings + "<a href=\"http://www.superpages.com/listings.jsp?C=plumbers&amp;PI=15\">Next</a>";
		/// <summary>
		/// 25 results at 10 a page give three pages. The markup mixes an entity-encoded name, a
		/// phone inside a link, and an address with a nested span and a line break.
		/// </summary>
		const string YellowBookPage = "<h1>Local Business Results (25)</h1>\n<div class=\"bizDetail\">\n<h2 class=\"bizName\"><a href=\"/profile/1\">Joe&#39;s Plumbing &amp; Heating</a></h2>\n<div class=\"phoneDigits\"><span>(214) 555-0101</span></div>\n<div class=\"bizAddr\"><address><span class=\"adr\"><div>123 Main St</div><div>Dallas, TX 75201</div></span></address></div>\n<a href=\"mailto:info@joes.com?subject=Inquiry\">Email</a>\n<a href=\"http://www.joes.com\" title=\"Go to website: http://www.joes.com\">Website</a>\n</div>\n"
			+ "<div class=\"bizDetail\">\n<h2 class=\"bizName\"><a href=\"/profile/2\">Elm Drains</a></h2>\n<div class=\"phoneDigits\"><a href=\"tel:1\">(972) 555-0199</a></div>\n<div class=\"bizAddr\"><address><span class=\"adr\">9 Elm Rd <span class=\"x\">Unit</span><br />Plano, TX 75023</span></address></div>\n</div>\n"
			+ "<li class=\"nextPage\"><a href=\"/yellow-pages/?what=plumbers&amp;page=2\">Next</a></li>";

		// Drives a parser in the program's order and returns the page URLs it hands out.
		static List<string> GetPageUrls(IWebSite site, string url, string content)
		{
			Assert.True(site.DoesPageHaveResults(content));
			Assert.True(site.SetStartPage(url, content));
			List<string> urls = new List<string>();
			for( string next = site.GetNextPageUrl(); next != null; next = site.GetNextPageUrl() )
				urls.Add(next);
			return urls;
		}

		/// <summary>
		/// Joins the fields with bars in constructor order, so a whole entry compares as one string
		/// and empty fields show as adjacent bars.
		/// </summary>
		static string GetFields(AddressEntry e)
		{
			return string.Join("|", e.Name, e.Phone, e.Address, e.City, e.State, e.Zipcode, e.Email, e.Website, e.Fax);
		}

		[Fact]
		public void SuperPagesCrawlsSeveralPages()
		{
			SuperPages site = new SuperPages();
			// The first URL gets PI=0 and later ones step by 15, with the start URL as their
			// prefix.
			Assert.Equal(new[] { SuperPagesUrl + "&PI=0", SuperPagesUrl + "&PI=15", SuperPagesUrl + "&PI=30" }, GetPageUrls(site, SuperPagesUrl, SuperPagesPage));
			List<AddressEntry> entries = site.ParseContent(SuperPagesPage);
			Assert.Equal(2, entries.Count);
			// The address keeps what comes before the last two comma parts, the fax loses its "
			// (fax)" suffix, and the email joins the text on either side of the image with @.
			Assert.Equal("Acme Plumbing|(214) 555-0101|12 Main St, Suite 4|Dallas|TX|75201|info@acme.com|http://www.acme.com|(214) 555-0102", GetFields(entries[0]));
			Assert.Equal("Bolt Pipes|(972) 555-0100|5 Oak Ave|Plano|TX|75023|||", GetFields(entries[1]));
		}

		[Fact]
		public void SuperPagesCrawlsOnePage()
		{
			SuperPages site = new SuperPages();
			// With a single page of results, the only URL handed out is the start URL itself,
			// without PI.
			Assert.Equal(new[] { SuperPagesUrl }, GetPageUrls(site, SuperPagesUrl, "<div>Results 1 - 2 of 2</div>\n" + SuperPagesListings));
			// The page passed here holds no listings, yet two entries are expected, the number the
			// start page given to SetStartPage held.
			Assert.Equal(2, site.ParseContent("<html></html>").Count);
		}

		[Fact]
		public void YellowBookCrawlsSeveralPages()
		{
			YellowBook site = new YellowBook();
			string url = "http://www.yellowbook.com/yellow-pages/?what=plumbers&page=";
			// The start URL has no page parameter; page=1 to page=3 are appended to it.
			Assert.Equal(new[] { url + "1", url + "2", url + "3" }, GetPageUrls(site, "http://www.yellowbook.com/yellow-pages/?what=plumbers", YellowBookPage));
			List<AddressEntry> entries = site.ParseContent(YellowBookPage);
			Assert.Equal(2, entries.Count);
			Assert.Equal("Joe's Plumbing & Heating|(214) 555-0101|123 Main St|Dallas|TX|75201|info@joes.com|www.joes.com|", GetFields(entries[0]));
			// The Unit span is dropped from the address, and the phone is taken from inside its
			// link.
			Assert.Equal("Elm Drains|(972) 555-0199|9 Elm Rd|Plano|TX|75023|||", GetFields(entries[1]));
		}

		[Fact]
		public void NoResults()
		{
			Assert.False(new SuperPages().DoesPageHaveResults("<p>Found 0 listings in 0 categories</p>"));
			Assert.False(new YellowBook().DoesPageHaveResults("<p>We couldn't find any matches</p>"));
			// A page without a result count makes SetStartPage return false.
			Assert.False(new SuperPages().SetStartPage(SuperPagesUrl, "<html></html>"));
			Assert.False(new YellowBook().SetStartPage("http://www.yellowbook.com/", "<html></html>"));
		}

		[Fact]
		public void SetMaximumResultsCutsThePages()
		{
			SuperPages superPages = new SuperPages();
			// A limit of 5 fits within the first page of 15 or 10, so only one URL is handed out.
			superPages.SetMaximumResults(5);
			Assert.Single(GetPageUrls(superPages, SuperPagesUrl, SuperPagesPage));
			YellowBook yellowBook = new YellowBook();
			yellowBook.SetMaximumResults(5);
			Assert.Single(GetPageUrls(yellowBook, "http://www.yellowbook.com/", YellowBookPage));
		}

		[Fact]
		public void SuperPagesDebugDumpsShortPages()
		{
			// Debug files land in the current directory, which is process-wide. The test therefore
			// works in a fresh temporary directory and restores and deletes it in finally.
			string old = Directory.GetCurrentDirectory();
			string dir = Directory.CreateTempSubdirectory().FullName;
			Directory.SetCurrentDirectory(dir);
			try
			{
				SuperPages site = new SuperPages();
				site.Debug = true;
				site.ParseContent(SuperPagesPage);
				// The dump holds the page text unchanged, and the log holds 2, the number of
				// listings on the page, although its header says 1 - 15.
				Assert.Equal(SuperPagesPage, File.ReadAllText(Path.Combine(dir, "debug1.html")));
				Assert.Equal("2", File.ReadAllText(Path.Combine(dir, "debug1.log")));
			}
			finally
			{
				Directory.SetCurrentDirectory(old);
				Directory.Delete(dir, true);
			}
		}
	}
}
