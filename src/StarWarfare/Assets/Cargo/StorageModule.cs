public class StorageModule : Module
{
	public EMaterial materialType;
	public int storageBonus = 10;

	public override void OnAttach ()
	{
		base.OnAttach ();
		ship.controller.faction.AddStorage(materialType, storageBonus);
	}

	public override void OnDetach ()
	{
		base.OnDetach ();
		ship.controller.faction.RemoveStorage(materialType, storageBonus);
	}
}
