using UnityEngine;

//A burning piece of a destroyed ship: its HP burns down over time, then it bursts and is removed.
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(Rigidbody))]
public class ShipDebris : MonoBehaviour {
	[SerializeField]
	private float _HP = 10;
	[SerializeField]
	private float _HPMax = 10;

	public float HP {
		get { return _HP; }
		set { _HP = value; }
	}

	public float HPMax {
		get { return _HPMax; }
		set { _HPMax = value; }
	}

	public Color color {
		get { return GetComponent<MeshRenderer>().material.color; }
		set { GetComponent<MeshRenderer>().material.color = value; }
	}

	void Update() {
		HP -= Time.deltaTime;
		if (HP <= 0)
			Explode();
	}

	void Explode() {
		var effectParams = new ParticleSystem.EmitParams();
		effectParams.position = transform.position;
		effectParams.startSize = Utility.Max(transform.localScale);
		effectParams.startColor = color;
		StaticFX.instance.smoke.Emit(effectParams, 1);
		StaticFX.instance.bits.Emit(effectParams, 1);
		Destroy(gameObject);
	}
}
