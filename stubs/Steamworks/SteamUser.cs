// Stand-in for Steamworks.NET's SteamUser: the one local user.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			// A fixed ID here, where Steam returns the logged-in user's own ID.
			return new CSteamID(1);
		}
	}
}
