/*
 * Holds a ship module's hit points and lowers them by incoming damage after the owning ship's
 * resistance for that damage type. The ship and item are reached through the ModulePart that
 * RequireComponent keeps on the same object.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(ModulePart))]
public class Module : MonoBehaviour, IDamageable
{
    private Rigidbody _body;

    [SerializeField]
    private ModulePart _modulePart;

    [Header("Damageable")]
    [SerializeField]
    private float _HP = 100f;
    [SerializeField]
    private float _HPMax = 100f;

    public float HP
    {
        get
        {
            return _HP;
        }

        set
        {
            _HP = value;
        }
    }

    public float HPMax
    {
        get
        {
            return _HPMax;
        }

        set
        {
            _HPMax = value;
        }
    }

    /// <summary>
    /// Fraction of health left: 25 HP of 100 gives 0.25.
    /// </summary>
    public float HPPercent
    {
        get
        {
            return HP / HPMax;
        }
    }

    /// <summary>
    /// Returns the ship's rigidbody, not one on this object.
    /// </summary>
    public Rigidbody body
    {
        get
        {
            return ship.body;
        }
    }

    public Vector3 position
    {
        get
        {
            return transform.position;
        }
    }

    public ModulePart modulePart
    {
        get
        {
            return _modulePart;
        }
    }

    public Ship ship
    {
        get
        {
            return modulePart.ship;
        }
    }

    public Item item
    {
        get
        {
            return modulePart.item;
        }
    }

    public virtual void OnAttach()
    {
    }

    public virtual void OnDetach()
    {
    }

    /// <summary>
    /// Resistance is capped at 0.9, so a tenth of the damage always lands. For example, 50 damage
    /// against a resistance of 0.95 is reduced with 0.9 and takes 5 HP. HP is not clamped here.
    /// </summary>
    public virtual void OnDamageReceived(DamageEvent dmgEvent)
    {
        float damage = dmgEvent.damage;

        damage *= 1f - Mathf.Min(0.9f, ship.statBonus.resistance[(int)dmgEvent.damageType]);

        HP -= damage;
    }

    public virtual void OnKilledBy(DamageEvent dmgEvent)
    {

    }

    GameObject IDamageable.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
}
