/// <summary>
/// Raises the owning faction's storage for one material by storageBonus on attach and removes the
/// same amount on detach; without a faction nothing changes.
/// </summary>
public class StorageModule : Module
{
	public EMaterial materialType;
	public int storageBonus = 10;

	public override void OnAttach ()
	{
		base.OnAttach ();
		if (ship.controller.faction) ship.controller.faction.AddStorage(materialType, storageBonus);
	}

	public override void OnDetach ()
	{
		base.OnDetach ();
		if (ship.controller.faction) ship.controller.faction.RemoveStorage(materialType, storageBonus);
	}
}
