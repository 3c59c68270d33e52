// Stand-in for the Steamworks.NET ids, enums and callback structs that the workshop code uses.
namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
	}

	public struct AccountID_t
	{
		public uint m_AccountID;

		public AccountID_t(uint value) { m_AccountID = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		public AccountID_t GetAccountID() { return new AccountID_t((uint)m_SteamID); }
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;

		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }

		public override string ToString() { return m_PublishedFileId.ToString(); }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct UGCQueryHandle_t
	{
		public ulong m_UGCQueryHandle;

		public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }
	}

	public struct UGCUpdateHandle_t
	{
		public ulong m_UGCUpdateHandle;

		public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
	}

	public enum EResult
	{
		k_EResultOK = 1,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeCommunity,
	}

	public enum ERemoteStoragePublishedFileVisibility
	{
		k_ERemoteStoragePublishedFileVisibilityPublic,
	}

	public enum EUserUGCList
	{
		k_EUserUGCList_Published,
		/// <summary>
		/// Subscribed is 1 here, while Steamworks numbers it 6, so casting this enum to or from a
		/// number differs.
		/// </summary>
		k_EUserUGCList_Subscribed,
	}

	public enum EUGCMatchingUGCType
	{
		/// <summary>
		/// Items_ReadyToUse is 0 here and 2 in Steamworks.
		/// </summary>
		k_EUGCMatchingUGCType_Items_ReadyToUse,
	}

	public enum EUserUGCListSortOrder
	{
		/// <summary>
		/// TitleAsc is 0 here and 2 in Steamworks.
		/// </summary>
		k_EUserUGCListSortOrder_TitleAsc,
	}

	public struct SteamUGCDetails_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public string m_rgchTitle;
		public string m_rgchDescription;
		public ERemoteStoragePublishedFileVisibility m_eVisibility;
	}

	public struct SteamUGCQueryCompleted_t
	{
		public UGCQueryHandle_t m_handle;
		public uint m_unNumResultsReturned;
	}

	public struct CreateItemResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct SubmitItemUpdateResult_t
	{
		public EResult m_eResult;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}
}
