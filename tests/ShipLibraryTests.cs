using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 9-10: ship files (save, new, load) and the ship library (browse, filter, load, warp in, build, workshop).
public class ShipLibraryTests
{
	static ShipEditor editor { get { return ShipEditor.instance; } }
	static ShipLibrary library { get { return Game.shipLibrary; } }

	static string[] Shown()
	{
		// Only entries active in the hierarchy, which are the ones the current filter shows, as
		// "name/source".
		return library.GetAllShips(false).Concat(library.GetAllStations(false)).Where(e => e.gameObject.activeInHierarchy).Select(e => e.name + "/" + e.source).ToArray();
	}

	static void OpenBuilder()
	{
		Playing.Play("click Ship Builder");
		Playing.StepUntil(() => Game.level == Level.Editor && editor && editor.enabled && !Game.instance.loadingScreenActive, 30f);
	}

	[Fact]
	public void DesignsAreSavedLoadedBackBrowsedPublishedAndWarpedIn()
	{
		Playing.BootInTempHome();
		OpenBuilder();
		string hawk = library.directoryUser + "Hawk/Hawk.ship";

		// a nameless design is refused; Hawk is saved, and a second save asks to overwrite it
		Playing.Play("type Ship Name", "click Save Ship", "click Confirm Save");
		Assert.Equal("Ship name is invalid. Please select another name.", editor.ui.ErrorLabel.text);
		Playing.Play("type Ship Name Hawk", "click Save Ship");
		Assert.Equal("<b>Hawk.ship</b> is a new ship file.\nSave new ship file?", editor.ui.SaveConfirmationText.text);
		Playing.Play("click Confirm Save", "wait");
		Assert.True(File.Exists(hawk));
		Assert.Equal(ShipLibraryEntry.Source.User, library.GetShipEntry("Hawk").source);
		Playing.Play("click Save Ship");
		Assert.Equal("<b>Hawk.ship</b> already exists.\nOverwrite ship save file?", editor.ui.SaveConfirmationText.text);

		// a new ship is one cube; the library loads Hawk back as it was saved
		Playing.Play("click Back To Editor", "click New Ship", "click Confirm New", "wait");
		Assert.Single(editor.ship.allParts);
		// The wait gives the library time to fill its entries before a filter is clicked.
		Playing.Play("click Open Library", "wait 40", "click My Creations");
		Assert.Equal(new[] { "Hawk/User" }, Shown());
		Playing.Play("click Default Creations");
		Assert.Equal(10, Shown().Length);
		Playing.Play("click All Creations", "toggle ShowStationsToggle off");
		Assert.Equal(9, Shown().Length);
		Playing.Play("toggle ShowStationsToggle on", "click entryRoot/Hawk");
		Assert.Equal("Hawk", library.infoPanel.libraryTarget.name);
		Assert.NotNull(library.SelectedImagePreview.texture);
		Playing.Play("click loadButton", "wait");
		Assert.False(library.visible);
		Assert.Equal(8, editor.ship.allParts.Count);
		Playing.Play("type Ship Name Hawk Copy", "click Save Ship", "click Confirm Save", "wait");
		// Re-saving a loaded design must give the same file apart from its name.
		Assert.Equal(File.ReadAllText(hawk).Replace("Hawk", "Hawk Copy"), File.ReadAllText(library.directoryUser + "Hawk Copy/Hawk Copy.ship"));

		// publish Hawk to the workshop
		Playing.Play("click Open Library", "wait 40", "click entryRoot/Hawk");
		Assert.True(library.WorkshopRoot.activeInHierarchy);
		Playing.Play("type WorkshopDescription A fast trader", "click WorkshopSubmitButton", "wait 5");
		Assert.Equal("A fast trader", library.publishedItems["Hawk"].m_rgchDescription);

		// Finish: the library warps a design in
		Playing.Play("click Close Library", "click Finish", "click Warp In Ships", "wait", "click entryRoot/Raptor", "click warpInButton", "seconds 5");
		// StartsWith because a warped-in ship's name can carry more than the design name.
		Ship raptor = Ship.allShips.Find(s => s.name.StartsWith("Raptor"));
		Assert.True(raptor.GetComponent<NPC>());
		Assert.True(raptor.transform.position.magnitude < 100f);

		// at the next start the published design is listed as downloaded, and subscribed
		Playing.Play("click Options", "click Main Menu", "wait 3");
		OpenBuilder();
		Playing.Play("click Open Library", "wait", "click Downloaded Creations");
		Assert.Equal(new[] { "Hawk/Download" }, Shown());
		// Field name as spelled in ShipLibrary.
		Assert.Single(library.susbcribedItems);
	}

	[Fact]
	public void InAGameTheEditorRefusesAnInvalidShipAndTheHomeStationBuildsDesignsForCredits()
	{
		Playing.NewGame("Alice");
		Faction faction = Player.playerFaction;
		Assert.Equal(1000, faction.credits);

		// at the shipyard of the system's neutral hub, editing refunds the ship's cost; a ship without engines is refused,
		// with its reason; Finish charges the new cost
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map");
		Playing.AtShipyard();
		Playing.Play("click Edit Ship", "wait");
		Ship ship = editor.ship;
		// 1257 is the 1000 credits plus the refund of Trader's cost of 257.
		Assert.Equal(1257, faction.credits);
		ShipEditorTests.ClickAt(ShipEditorTests.Stern(ship.engines[0]));
		Playing.Play("key Delete", "wait", "click Finish");
		Assert.Equal("Ship has no engines!", editor.ui.ErrorLabel.text);
		Assert.True(editor.enabled);
		Playing.Play("key 5");
		// The engine's origin on the stern of a cube at local z 0, then stretched one unit to the
		// right.
		ShipEditorTests.ClickAt(ShipEditorTests.Stern(ship.hullParts.Find(p => p is Cube && p.transform.localPosition.z == 0)));
		ShipEditorTests.ClickAt(ShipEditorTests.Stern(ship.hullParts.Find(p => p is Cube && p.transform.localPosition.z == 0)) + Vector3.right);
		Playing.Play("type Ship Name Hawk", "click Save Ship", "click Confirm Save", "click Finish", "wait");
		Assert.False(editor.enabled);
		Assert.Equal(1257 - ship.cost, faction.credits);
		int credits = faction.credits;

		// the library shows the player's own designs; building needs a home station
		Playing.AtShipyard();
		Playing.Play("click Build Ship", "wait");
		Assert.Equal(new[] { "Hawk/User" }, Shown());
		Playing.Play("click entryRoot/Hawk", "click buildButton", "click Close Library");
		// With no home station the build click must not charge anything.
		Assert.Equal(credits, faction.credits);

		// the story's last reward: the home station (as MainEncounterStation gives it)
		StationEncounter station = Object.Instantiate(WorldBuilder.instance.stationEncounter);
		station.transform.SetParent(StarMap.sector.transform);
		station.transform.ResetCoordinates(true, true, true);
		station.Init(library.GetStationEntry("Outpost"));
		int cost = library.GetShipEntry("Hawk").cost;
		Playing.Play("click Build Ship", "wait", "click entryRoot/Hawk");
		// Six clicks try more builds than the credits allow; this holds only while credits / cost
		// is 6 or less.
		for (int i = 0; i < 6; i++)
			Playing.Play("click buildButton");
		// Integer division: credits 900 at cost 250 builds 3 ships and leaves 150.
		int built = credits / cost;
		Assert.Equal(Enumerable.Repeat("Hawk", built), station.GetStoredShips().Select(s => s.entry.name));
		Assert.Equal(credits - built * cost, faction.credits);
	}

	// the Raptor loaded in the editor and saved, once as a player with a comma-decimal language does: the same file
	[Fact]
	public void ADesignLoadsAndSavesTheSameUnderACommaDecimalLanguage()
	{
		Playing.BootInTempHome();
		OpenBuilder();
		CultureInfo culture = CultureInfo.CurrentCulture;
		try {
			foreach (string name in new[] { "Raptor A", "Raptor B" }) {
				Playing.Play("click Open Library", "wait 40", "click entryRoot/Raptor", "click loadButton", "wait");
				Playing.Play("type Ship Name " + name, "click Save Ship", "click Confirm Save", "wait");
				// Set after the save, so the first pass saves under the original culture and the
				// second loads and saves under de-DE.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			}
		}
		finally {
			CultureInfo.CurrentCulture = culture;
		}
		Assert.Equal(File.ReadAllText(library.directoryUser + "Raptor A/Raptor A.ship").Replace("Raptor A", "Raptor B"), File.ReadAllText(library.directoryUser + "Raptor B/Raptor B.ship"));
	}

	[Fact]
	public void AStationPublishedTwiceFromTheWorkshopIsTakenIntoTheGame()
	{
		// two public workshop items of one title (a station design, Outpost as Depot, published twice), there at the next start:
		// both are listed as published, and the downloaded station is subscribed, so it is in the game
		Playing.BootInTempHome();
		string workshop = Application.persistentDataPath + "/workshop/";
		for (int id = 1; id <= 2; id++)
		{
			// Each item is one content folder holding the .ship and one items file with its title,
			// "0" and its description; both items share the title Depot.
			Directory.CreateDirectory(workshop + "content/548020/" + id);
			File.WriteAllText(workshop + "content/548020/" + id + "/Depot.ship", File.ReadAllText("Data/ShipLibrary/Stations/Outpost.ship").Replace("\"Outpost\"", "\"Depot\""));
			Directory.CreateDirectory(workshop + "items/548020");
			File.WriteAllLines(workshop + "items/548020/" + id + ".txt", new[] { "Depot", "0", "A depot" });
		}
		Commands.Listen();
		int logged = Commands.Log.Count();
		// Booting again makes the library read the workshop folders written above.
		Start.Boot();
		Playing.Play("wait 2");
		Assert.DoesNotContain(Commands.Log.Skip(logged), x => x.StartsWith("Exception"));
		Assert.Equal("A depot", library.publishedItems["Depot"].m_rgchDescription);
		// Two items with one title must give a single downloaded station.
		Assert.Equal(new[] { "Depot" }, library.GetAllStations(true).Where(e => e.source == ShipLibraryEntry.Source.Download).Select(e => e.name));
	}
}
