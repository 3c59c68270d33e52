// Stand-in for Steamworks.NET's SteamFriends: the OS user name as persona, and no overlay (the page is logged).
using UnityEngine;

namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return System.Environment.UserName;
		}

		public static void ActivateGameOverlayToWebPage(string pchURL)
		{
			Debug.Log("Steam overlay: " + pchURL);
		}
	}
}
