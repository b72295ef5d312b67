/*
 * Holds one business listing as nine strings that the constructor sets once and the get-only
 * properties expose. Program writes them as one CSV row in this order, and the tests expect
 * missing fields as empty strings.
 */
namespace YellowPagesCrawler
{
	public class AddressEntry
	{
		public AddressEntry(string name, string phone, string address, string city, string state, string zipcode, string email, string website, string fax)
		{
			Name = name;
			Phone = phone;
			Address = address;
			City = city;
			State = state;
			Zipcode = zipcode;
			Email = email;
			Website = website;
			Fax = fax;
		}

		public string Name { get; }
		public string Phone { get; }
		public string Address { get; }
		public string City { get; }
		public string State { get; }
		public string Zipcode { get; }
		public string Email { get; }
		public string Website { get; }
		public string Fax { get; }
	}
}
