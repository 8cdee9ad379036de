// Stand-in for the maker's licence server, which can't be had here. It always refuses, so the
// program runs in its DEMO mode; no key, setting or start passes it.
namespace LicenseServer
{
	public static class StringCipher
	{
		public static bool VerifyLicense(string companyName, string productName)
		{
			return false;
		}
	}
}
