using System.Linq;
using UnityEngine;
using Xunit;

// Job 27: the neutral hub of the starting system: its shop sells blueprints while the credits last, its recruitment hires
// crew while the hub and the ship have them and room for them.
public class ShopTests
{
	[Fact]
	public void TheHubsShopSellsBlueprintsTillTheCreditsRunOutAndItsRecruitmentHiresCrew()
	{
		AlliesTests.StartPlaying("Haggler");
		Player player = Player.instance;
		Ship ship = player.ship;
		// Single also checks that the starting system has exactly one hub.
		NeutralHubEncounter hub = StarMap.system.GetComponentsInChildren<NeutralHubEncounter>().Single();
		StoryTests.Arrive(hub.sector);
		Assert.Equal("Neutral Hub", ModalDialog.instance.Header.text);
		Assert.Equal(new[] { "Recruit Crew", "Shop for upgrades", "Access Shipyard", "Leave" }, StoryTests.Choices());

		// the shop: its station picked from the dialog, then the blueprints bought one after the other till one costs more
		// than is left; that one is refused
		Playing.Play("click Choice 2", "wait");
		Assert.True(ContextMenu.target.GetComponent<Trader>());
		Playing.Play("click Open Shop", "wait");
		Assert.Equal(1, Player.ui.animState);
		Shop shop = Player.ui.shop;
		Assert.Equal(player.credits.ToString(), shop.MyCreditsLabel.text);
		Assert.Equal(hub.items, shop.entries.Select(e => e.item));
		int bought = 0;
		// The loop always buys the first entry and ends only at one the credits can't pay for. The
		// hub must therefore hold such an item, or entries[0] runs past the list.
		while (true) {
			Item item = shop.entries[0].item;
			int credits = player.credits, count = shop.entries.Count;
			Playing.Play("hover Shop/Shop Entries/Shop Entry(Clone)");
			Assert.Equal(item.name, Roots.instance.tooltip.nameLabel.text);
			Playing.Play("click Shop/Shop Entries/Shop Entry(Clone)", "wait");
			// A refused purchase leaves the credits, the faction's unlocks and the shop list
			// unchanged.
			if (credits < item.blueprintCost) {
				Assert.Equal(credits, player.credits);
				Assert.False(Player.playerFaction.IsUnlocked(item));
				Assert.Equal(count, shop.entries.Count);
				break;
			}
			bought++;
			Assert.True(Player.playerFaction.IsUnlocked(item));
			Assert.Equal(credits - item.blueprintCost, player.credits);
			Assert.DoesNotContain(item, hub.items);
			Assert.Equal(count - 1, shop.entries.Count);
			Assert.Equal(player.credits.ToString(), shop.MyCreditsLabel.text);
		}
		Assert.True(bought > 0);
		Playing.Play("click Close Shop", "wait");
		Assert.Equal(0, Player.ui.animState);

		// recruitment (credits from the Cheats panel): its station clicked; 5 crew hired at 25 credits each
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Add Credits");
		Game.cheats.gameObject.SetActive(false);
		// Clicks at the recruitment ship's aim point, so the click lands on the ship itself.
		Playing.ClickOn(t => t.GetComponent<Recruitment>(), Object.FindObjectOfType<Recruitment>().GetComponent<Ship>().GetAimPoint());
		Playing.Play("click Recruit Crew", "wait");
		Assert.Equal(2, Player.ui.animState);
		RecruitmentUI recruitment = Player.ui.recruitment;
		Assert.Equal(hub.crew, recruitment.maxCrew);
		int aboard = ship.GetCrew(), offered = hub.crew, money = player.credits;
		Playing.Play("slide Crew To Hire 5", "click Hire", "wait");
		Assert.Equal(aboard + 5, ship.GetCrew());
		// 125 is 5 crew at 25 credits each.
		Assert.Equal(money - 125, player.credits);
		Assert.Equal(offered - 5, hub.crew);
		Assert.Equal(ship.GetCrew().ToString(), recruitment.YourCrewLabel.text);

		// asking for more than the hub has asks for what it has; a full ship (Cheats panel) takes none and pays nothing
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Fill Inventory");
		Game.cheats.gameObject.SetActive(false);
		Assert.Equal(ship.maxCrew, ship.GetCrew());
		offered = hub.crew;
		money = player.credits;
		Playing.Play("slide Crew To Hire 999");
		// The slider is clamped: asking for 999 shows the number the hub has.
		Assert.Equal(offered.ToString(), recruitment.CountLabel.text);
		Playing.Play("click Hire", "wait");
		// The ship is already full, so Hire takes no crew, costs nothing and leaves the hub's crew
		// as it was.
		Assert.Equal(ship.maxCrew, ship.GetCrew());
		Assert.Equal(money, player.credits);
		Assert.Equal(offered, hub.crew);
		Playing.Play("click Close Recruitment", "wait");
		Assert.Equal(0, Player.ui.animState);
	}
}
