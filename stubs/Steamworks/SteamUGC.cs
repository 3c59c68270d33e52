// Stand-in for Steamworks.NET's SteamUGC (the workshop): a folder under Application.persistentDataPath plays the workshop.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
	// <persistentDataPath>/workshop/content/<appid>/<id>/ holds an item's files, as Steam's download folder does,
	// <persistentDataPath>/workshop/items/<appid>/<id>.txt its title, visibility and description, and <id>.png its preview.
	// The local user is the only one, so every item is theirs and every item counts as subscribed.
	public static class SteamUGC
	{
		class ItemUpdate
		{
			public AppId_t app;
			public SteamUGCDetails_t details;
			public string content;
			public string preview;
		}

		static ulong lastHandle = 0;
		static Dictionary<ulong, List<SteamUGCDetails_t>> queries = new Dictionary<ulong, List<SteamUGCDetails_t>>();
		static Dictionary<ulong, ItemUpdate> updates = new Dictionary<ulong, ItemUpdate>();

		static string ContentFolder(AppId_t app)
		{
			return Application.persistentDataPath + "/workshop/content/" + app.m_AppId;
		}

		static string ItemsFolder(AppId_t app)
		{
			return Application.persistentDataPath + "/workshop/items/" + app.m_AppId;
		}

		static SteamUGCDetails_t ReadDetails(string file)
		{
			string[] lines = File.ReadAllLines(file);
			SteamUGCDetails_t details = new SteamUGCDetails_t();
			details.m_nPublishedFileId = new PublishedFileId_t(ulong.Parse(Path.GetFileNameWithoutExtension(file)));
			details.m_rgchTitle = lines[0];
			details.m_eVisibility = (ERemoteStoragePublishedFileVisibility)int.Parse(lines[1]);
			details.m_rgchDescription = string.Join("\n", lines, 2, lines.Length - 2);
			return details;
		}

		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
		{
			string folder = ContentFolder(nConsumerAppId);
			Directory.CreateDirectory(folder);

			// Ids count per app from 1, one past the largest item folder (folders 1 and 4 give 5),
			// where Steam gives each new item its own published file id.
			ulong id = 1;
			foreach (string dir in Directory.GetDirectories(folder))
				id = System.Math.Max(id, ulong.Parse(Path.GetFileName(dir)) + 1);
			Directory.CreateDirectory(folder + "/" + id);

			CreateItemResult_t result = new CreateItemResult_t();
			result.m_eResult = EResult.k_EResultOK;
			result.m_nPublishedFileId = new PublishedFileId_t(id);
			return SteamAPI.Finish(result);
		}

		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
		{
			ItemUpdate update = new ItemUpdate();
			update.app = nConsumerAppId;

			string file = ItemsFolder(nConsumerAppId) + "/" + nPublishedFileID + ".txt";
			if (File.Exists(file))
				update.details = ReadDetails(file);
			update.details.m_nPublishedFileId = nPublishedFileID;

			lastHandle++;
			updates[lastHandle] = update;
			return new UGCUpdateHandle_t(lastHandle);
		}

		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
		{
			updates[handle.m_UGCUpdateHandle].details.m_rgchTitle = pchTitle;
			return true;
		}

		public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
		{
			updates[handle.m_UGCUpdateHandle].details.m_rgchDescription = pchDescription;
			return true;
		}

		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
		{
			updates[handle.m_UGCUpdateHandle].content = pszContentFolder;
			return true;
		}

		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
		{
			updates[handle.m_UGCUpdateHandle].preview = pszPreviewFile;
			return true;
		}

		public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
		{
			updates[handle.m_UGCUpdateHandle].details.m_eVisibility = eVisibility;
			return true;
		}

		/// <summary>
		/// The change note is ignored here, while Steam keeps it in the item's change history.
		/// </summary>
		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
		{
			ItemUpdate update = updates[handle.m_UGCUpdateHandle];
			updates.Remove(handle.m_UGCUpdateHandle);
			string id = update.details.m_nPublishedFileId.ToString();

			if (update.content != null)
			{
				// the new content replaces the old
				string folder = ContentFolder(update.app) + "/" + id;
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
				Directory.CreateDirectory(folder);

				foreach (string file in Directory.GetFiles(update.content, "*", SearchOption.AllDirectories))
				{
					string target = Path.Combine(folder, Path.GetRelativePath(update.content, file));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(file, target);
				}
			}

			string items = ItemsFolder(update.app);
			Directory.CreateDirectory(items);
			if (update.preview != null)
				File.Copy(update.preview, items + "/" + id + ".png", true);
			File.WriteAllLines(items + "/" + id + ".txt", new string[] { update.details.m_rgchTitle, ((int)update.details.m_eVisibility).ToString(), update.details.m_rgchDescription });

			SubmitItemUpdateResult_t result = new SubmitItemUpdateResult_t();
			result.m_eResult = EResult.k_EResultOK;
			return SteamAPI.Finish(result);
		}

		public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
		{
			// published or subscribed, the list is every submitted item, by title
			List<SteamUGCDetails_t> items = new List<SteamUGCDetails_t>();
			string folder = ItemsFolder(nConsumerAppID);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.txt"))
					items.Add(ReadDetails(file));
			}
			// Every item comes back in one list whatever the page, where Steam returns at most 50
			// results per page.
			items.Sort((a, b) => string.CompareOrdinal(a.m_rgchTitle, b.m_rgchTitle));

			lastHandle++;
			queries[lastHandle] = items;
			return new UGCQueryHandle_t(lastHandle);
		}

		public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
		{
			SteamUGCQueryCompleted_t result = new SteamUGCQueryCompleted_t();
			result.m_handle = handle;
			result.m_unNumResultsReturned = (uint)queries[handle.m_UGCQueryHandle].Count;
			return SteamAPI.Finish(result);
		}

		public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
		{
			// Only id, title, visibility and description are set and the other details fields keep
			// their defaults; an index past the end throws here, where Steam returns false.
			pDetails = queries[handle.m_UGCQueryHandle][(int)index];
			return true;
		}

		public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
		{
			return queries.Remove(handle.m_UGCQueryHandle);
		}
	}
}
