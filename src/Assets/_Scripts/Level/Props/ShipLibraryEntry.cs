/*
 * Wraps one saved ship file as a library entry. Load records the path, builds an inactive prefab
 * Ship from it as a child of this object, fills the UI labels and works out the content folder;
 * the read-only stat properties then forward to that prefab, which is rebuilt on access if it is
 * gone. Spawn clones the prefab into an active NPC ship with its category's essential upgrades and
 * a random set of optional ones. Workshop upload is a chain of asynchronous Steam call results:
 * UploadToWorkshop either updates an already published item or creates one, OnCreateItem saves the
 * preview PNG and calls SendUGCUpdate, and OnSubmitItem clears the library's waiting flag and
 * refreshes its published list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

/// <summary>
/// This represents a single file entry in the ShipLibrary.
/// If a ship is created using the editor, it will instantiate one of these, and load its data.
/// </summary>
[DisallowMultipleComponent]
public class ShipLibraryEntry : MonoBehaviour
{
    /// <summary>
    /// Where the file came from; User is the only source UploadToWorkshop accepts, and it also
    /// makes an entry loadable outside the editor.
    /// </summary>
    public enum Source
    {
        Default,
        User,
        Download,
        COUNT
    }

    [Header("UI")]
    public Text NameLabel;
    public Text CategoryLabel;
    public Text CostLabel;
    public Text CrewLabel;
    public RawImage ImagePreview;

    public Source source;
    /// <summary>
    /// Created on the first LoadScreenshot at 512x512 and reused afterwards; SavePreviewFile reads
    /// its pixels, so a screenshot must be taken before saving the preview.
    /// </summary>
    public RenderTexture imagePreviewTexture;

    private bool _includeInGame = true;
    [SerializeField]
    private Ship _prefab;
    public string path;
    /// <summary>
    /// Folder uploaded as workshop content. For a local ship Load strips the file name, e.g.
    /// "ships/Falcon.ship" becomes "ships/", so the value ends in a separator, which SendUGCUpdate
    /// relies on when it appends the preview file name.
    /// </summary>
    public string contentPath = string.Empty;

    // for workshop uploading
    private PublishedFileId_t publishFileId;

    // for identifying the ship
    // when building saved from the workshop
    [Header("Steam Workshop")]
    public ulong steamid;
    public Image steamWorkshopIcon;
    /// <summary>
    /// Held in fields so each pending call result lives until its callback arrives.
    /// </summary>
    protected CallResult<CreateItemResult_t> createItemCallback;
    protected CallResult<SubmitItemUpdateResult_t> submitItemCallback;

    /// can the player load this
    public bool loadable
    {
        // During the game level an entry counts only if the player's faction lists it as an
        // available ship or station; user-made ships, and every entry in the editor, are loadable
        // regardless.
        get
        {
            bool inGame = false;
            if (Game.level == Level.Game)
            {
                inGame = Player.playerFaction.availableShips.Contains(this) || Player.playerFaction.availableStations.Contains(this);
            }
            return source == Source.User || Game.level == Level.Editor || inGame;
        }
    }

    /// can the player build this
    public bool buildable
    {
        get
        {
            return true;
        }
    }

    public bool isFromWorkshop
    {
        get
        {
            return steamid != 0;
        }
    }

    public bool includeInGame
    {
        get
        {
            return _includeInGame;
        }
        set
        {
            _includeInGame = value;
        }
    }

    public Ship prefab
    {
        get
        {
            // Unity's bool test is false for null and for a destroyed object, so a prefab
            // destroyed elsewhere is rebuilt from path here.
            if (!_prefab)
            {
                Debug.LogWarning("No prefab loaded - reloading", this);
                LoadPrefab();
            }
            return _prefab;
        }
    }

    public void LoadPrefab()
    {
        _prefab = Ship.Create(path);
        _prefab.gameObject.layer = 0;
        _prefab.OnEditEnd();
        // Crews the template well above its minimum, e.g. minCrew 4 gives 4*2+10 = 18 crew.
        _prefab.AddCrew(_prefab.minCrew*2 + 10);
        _prefab.transform.SetParent(transform);
		Utility.ResetCoordinates (_prefab.transform, true, true, true);
        // Kept inactive as a template; Spawn activates each clone instead.
        _prefab.gameObject.SetActive(false);

        // Each label is optional and is only filled when assigned.
        if (NameLabel)
        {
            NameLabel.text = _prefab.name;
        }
        if (CategoryLabel)
        {
            CategoryLabel.text = _prefab.category.name;
        }
        if (CostLabel)
        {
            CostLabel.text = _prefab.cost.ToString();
        }
        if (CrewLabel)
        {
            CrewLabel.text = _prefab.minCrew.ToString();
        }
    }

    [UnityEngine.ContextMenu("Take Screenshot")]
    public void LoadScreenshot()
    {
        if (!imagePreviewTexture)
        {
            imagePreviewTexture = new RenderTexture(512, 512, 24);
        }
        Camera cam = Game.shipLibrary.previewCamera;
        Game.shipLibrary.previewMesh.gameObject.SetActive(true);
        // Uses _prefab directly, so LoadPrefab must have run before a screenshot is taken.
        Game.shipLibrary.previewMesh.mesh = _prefab.hull.mesh;
        cam.targetTexture = imagePreviewTexture;
        ImagePreview.texture = imagePreviewTexture;
        Transform t = Game.shipLibrary.previewMesh.transform;
        // Puts the camera on the diagonal three radii out on each axis, e.g. radius 10 gives an
        // offset of (30,30,30), about 52 units from the mesh.
        cam.transform.position = t.transform.position + Vector3.one * _prefab.radius * 3;
        cam.transform.LookAt(t.transform);
        cam.Render();
        // Detaching the target after the single Render keeps later camera renders from overwriting
        // the preview.
        cam.targetTexture = null;
        Game.shipLibrary.previewMesh.gameObject.SetActive(false);
    }

    /// <summary>
    /// Every stat below reads through prefab, so reading any of them reloads the ship file if the
    /// prefab is missing.
    /// </summary>
    public ShipCategory category
    {
        get { return prefab.category; }
    }

    public float firepower
    {
        get { return prefab.firepower; }
    }

    public float radius
    {
        get { return prefab.radius; }
    }

    public float mass
    {
        get { return prefab.mass; }
    }

    public float volume
    {
        get { return prefab.volume; }
    }

    public float maxSpeedAtFullHealth
    {
        get { return prefab.maxSpeedAtFullHealth; }
    }

    public int turretGroupCount
    {
        get { return prefab.turretGroupCount; }
    }

    public int turretsOffense
    {
        get { return prefab.turretsOffense; }
    }

    public int turretsDefense
    {
        get { return prefab.turretsDefense; }
    }

    public int cost
    {
        get { return prefab.cost; }
    }

    public int weaponSlotsUsed
    {
        get { return prefab.weaponSlotsUsed; }
    }

    public int minCrew
    {
        get { return prefab.minCrew; }
    }

    public int maxCrew
    {
        get { return prefab.maxCrew; }
    }

    public void Refresh()
    {
        // The old instance is destroyed first so it does not stay behind as a second child.
        if(_prefab)
            Destroy(_prefab.gameObject);
        LoadPrefab();
    }

    /// <summary>
    /// Returns false and logs when the file does not exist; path keeps the bad value either way.
    /// </summary>
    public bool Load(string _path)
    {
        path = _path;
        if (System.IO.File.Exists(path))
        {
            LoadPrefab();
            name = prefab.name;
            // Writes the ship name into the first Text found on this object or its children.
            this.GetComponentInChildren<Text>().text = name;
            // steamid is unsigned, so this branch is taken only when it is zero.
            if (steamid <= 0)
            {
                contentPath = path.Replace(this.name + ".ship", string.Empty);
            }
            else
            {
                contentPath = Game.shipLibrary.workshopContentPath + steamid.ToString() + "/";
            }
            return true;
        }
        Debug.LogError("Invalid path " + path);
        return false;
    }

	public void OnClick()
	{
        Game.shipLibrary.selected = this;
	}


	public Ship Spawn()
	{
		// The clone becomes an active NPC with the game's current difficulty applied.
		Ship ship = Instantiate( prefab);
		ship.gameObject.SetActive( true);
		NPC npc = ship.GetOrAddComponent<NPC>();
        npc.Apply(Game.instance.difficulty);

		// essentials
		foreach( Upgrade essential in ship.category.essentialUpgrades)
		{
			ship.AddUpgrade(essential);
		}

		// random optional
		HashSet<Upgrade> available = new HashSet<Upgrade>( ship.category.optionalUpgrades);

		foreach( Upgrade essential in ship.category.essentialUpgrades)
		{
			available.Remove( essential);
		}

		foreach( TurretPart turret in ship.turrets)
		{
			foreach(Upgrade upgrade in turret.turret.optionalUpgrades)
			{
				available.Add( upgrade);
			}
		}
		List<Upgrade> options = new List<Upgrade>(available);
		// Draws optionalUpgradeCount picks and removes each from options, so no upgrade is added
		// twice.
		for( int i = 0; i < ship.category.optionalUpgradeCount; ++i)
		{
			Upgrade upgrade = options.GetRandom();
			ship.AddUpgrade( upgrade);
			options.Remove( upgrade);
		}

		// The starting state follows the star map; BroadcastMessage reaches components on the ship
		// and all its children.
		if (StarMap.warping)
		{
			ship.shipState = EShipState.Warping;
			ship.BroadcastMessage("OnPlayerWarpBegin");

		}
		else
		{
			ship.shipState = EShipState.Idle;
			ship.BroadcastMessage("OnPlayerWarpExit");
		}

		return ship;
	}

    public void OnShipLibraryOpen()
    {
        // Shows the workshop icon only for entries with a workshop id.
        steamWorkshopIcon.enabled = isFromWorkshop;
    }

    [UnityEngine.ContextMenu("Save Preview File")]
    private void SavePreviewFile()
    {
        // do the screenshots to png and save that too
        int width = imagePreviewTexture.width;
        int height = imagePreviewTexture.height;
        // ReadPixels copies from RenderTexture.active, so the preview texture is made active here
        // and reset to null afterwards.
        RenderTexture.active = imagePreviewTexture;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        var bytes = tex.EncodeToPNG();
        // The PNG is written beside the ship file, e.g. "ships/Falcon.ship" gives
        // "ships/Falcon.png", the same file SendUGCUpdate names as the preview for a local ship.
        string imagePath = this.path.Replace(".ship", ".png");
        System.IO.File.WriteAllBytes(imagePath, bytes);
        RenderTexture.active = null;
        Debug.Log(this.name + " preview image " + width + "x" + height + " saved to " + this.path, this);
    }

    [UnityEngine.ContextMenu("Create Workshop Item")]
    public void UploadToWorkshop()
    {
        // upload a .ship file to the workshop 
        if (steamid > 0)
        {
            Debug.LogError("Cannot upload this to workshop - it is already downloaded with id " + steamid, this);
            return;
        }

        if (this.source != Source.User)
        {
            Debug.LogError("Cannot upload this to workshop - it is set with source " + this.source, this);
            return;
        }
        if (SteamManager.Initialized)
        {
            // Set before any asynchronous call; the callbacks clear it.
            Game.shipLibrary.waiting = true;
            // Published items are matched by entry name, and a match skips creation and goes
            // straight to an update.
            if (Game.shipLibrary.isPublished(this))
            {
                SteamUGCDetails_t item = Game.shipLibrary.publishedItems[this.name];
                publishFileId = item.m_nPublishedFileId;
                SendUGCUpdate(publishFileId);
            }
            else
            {
                // CreateItem returns a call handle; OnCreateItem runs when Steam answers it.
                createItemCallback = CallResult<CreateItemResult_t>.Create(OnCreateItem);
                SteamAPICall_t handle = SteamUGC.CreateItem(Game.appid, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
                createItemCallback.Set(handle, null);
            }
        }
        else
        {
            Debug.LogError("Steam Manager not initialized");
        }
    }

    //--------------------------------------------------------------------------------------------------
    // Function: OnCreateItem
    // Description: Called when we create a new workshop item
    //--------------------------------------------------------------------------------------------------
    void OnCreateItem(CreateItemResult_t cb, bool bIOFailure)
    {
        Debug.Log("OnCreateItem - STEAM CALL BACK");

        Debug.Log("Accept User agreement");
        // The overlay opens the new item's page, and waiting is cleared before the result is
        // checked, so a failed create ends the wait and goes no further.
        SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + cb.m_nPublishedFileId.m_PublishedFileId.ToString());

        Game.shipLibrary.waiting = false;

        // The preview PNG is saved before the update because SendUGCUpdate points the item preview
        // at that file.
        if (cb.m_eResult == EResult.k_EResultOK)
        {
            Debug.Log("Created Workshop Item " + cb.m_nPublishedFileId, this);
            SavePreviewFile();
            publishFileId = cb.m_nPublishedFileId;
            SendUGCUpdate(publishFileId);
        }
    }

    private void SendUGCUpdate(PublishedFileId_t fileid)
    {
        // Use this call to create asynchronous calls for this item.
        submitItemCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItem);
        // GetFullPath turns a relative contentPath into an absolute folder path for the content
        // upload.
        string contentfolder = System.IO.Path.GetFullPath(contentPath);
        string previewpath = contentfolder + this.name + ".png"; // previewFilePath
        string itemDescription = Game.shipLibrary.WorkshopDescription.text;
        // One update handle carries the title, description from the library's text field, content
        // folder, preview image and public visibility, then a single submit sends them together.
        UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(Game.appid, fileid);
        SteamUGC.SetItemTitle(handle, this.name);
        SteamUGC.SetItemDescription(handle, itemDescription);
        SteamUGC.SetItemContent(handle, contentfolder); // dir
        SteamUGC.SetItemPreview(handle, previewpath); // image
        SteamUGC.SetItemVisibility(handle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
        SteamAPICall_t submitCall = SteamUGC.SubmitItemUpdate(handle, "New Upload");
        submitItemCallback.Set(submitCall, null);
    }
               
    private void OnSubmitItem(SubmitItemUpdateResult_t cb, bool bIOFailure)
    {
        Debug.Log("OnSubmitItem - STEAM CALL BACK");
        // When the legal agreement is pending, the item page is opened so the user can accept it,
        // and the wait ends.
        if (cb.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            Debug.Log("Accept User agreement");
            SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + publishFileId.m_PublishedFileId.ToString());
            Game.shipLibrary.waiting = false;
        }
        // On success the library reloads its published items and drops the current selection.
        if (cb.m_eResult == EResult.k_EResultOK)
        {
            Debug.Log("Upload OK");
            Game.shipLibrary.waiting = false;
            Game.shipLibrary.CheckAllPublishedItems();
            if(Game.shipLibrary.selected)
            {
                Game.shipLibrary.selected = null;
            }
        }
        
    }
}
