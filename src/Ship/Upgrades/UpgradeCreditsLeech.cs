using UnityEngine;

/// <summary>
/// Pays the player credits whenever Player.playerShip deals damage.
/// </summary>
public class UpgradeCreditsLeech : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }
    public int minCredits = 1;
    public float dmgToCredits = 0.05f;

    public override void OnDamageDealt(DamageEvent dmgEvent)
    {
        base.OnDamageDealt(dmgEvent);
        if (ship == Player.playerShip)
        {
            // Each hit pays at least minCredits: 100 damage gives 5, while 8 damage rounds 0.4
            // down to 0 and so gives 1.
            Player.instance.credits += Mathf.Max(minCredits, Mathf.RoundToInt(dmgToCredits * dmgEvent.damage)) ;
        }
    }
}
