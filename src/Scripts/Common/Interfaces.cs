/*
 * Contracts shared by combat and the ship editor. Damageable objects expose health, their
 * GameObject, Rigidbody, owning Ship and position. Damage sources are told when they deal damage
 * or kill, and both sides receive the same DamageEvent. The other two interfaces declare scale,
 * rotate, translate and stretch-placement operations.
 */
using UnityEngine;

public interface IDamageable {
    float HP { get; set; }
    float HPMax { get; set; }

    float HPPercent { get; }

    void OnDamageReceived(DamageEvent dmgEvent);

    void OnKilledBy(DamageEvent dmgEvent);

    GameObject gameObject { get; }
    Rigidbody body { get; }
    Ship ship { get; }

    Vector3 position { get; }
}

public interface IDamageSource {
    void OnDamageDealt(DamageEvent dmgEvent);

    void OnKill(DamageEvent dmgEvent);

    GameObject gameObject { get; }
}

interface ITransform {
    void Scale(int offset, Vector3 axis);
    void Rotate(float angle, Vector3 axis, Vector3 pt);
    void Translate(Vector3 mov);
}

interface IStretchable {
    void Stretch(Vector3 start, Vector3 end, Vector3 normal);
    void PlaceOrigin(Vector3 pt, Vector3 normal);
    void PlaceFinal();
}
