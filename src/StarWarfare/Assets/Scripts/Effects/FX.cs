using UnityEngine;
using System.Collections;

// A particle effect (mostly pooled): plays all its particle systems; a pooled one goes back to its pool after duration.
[DisallowMultipleComponent]
public class FX : MonoBehaviour {
	public float duration = 5;
	// the debris particle systems, switched by enableEmissionBits
	public ParticleSystem[] bits = new ParticleSystem[0];

	ParticleSystem[] _particles;
	public ParticleSystem[] particles {
		get {
			if(_particles == null){
				_particles = GetComponentsInChildren<ParticleSystem>(true);
			}
			return _particles;
		}
	}

	public Color color {
		set {
			foreach(ParticleSystem p in particles){
				p.startColor = new Color(value.r, value.g, value.b, p.startColor.a);
			}
		}
	}

	public bool enableEmission {
		set {
			foreach(ParticleSystem p in particles){
				p.enableEmission = value;
			}
		}
	}

	public bool enableEmissionBits {
		set {
			foreach(ParticleSystem p in bits){
				p.enableEmission = value;
			}
		}
	}

	// clear: drop the particles left from the previous play
	public void Play(bool clear = true){
		foreach(ParticleSystem p in particles){
			if(clear){
				p.Clear(false);
			}
			p.Play(false);
		}
		StopAllCoroutines();
		if(GetComponent<PoolObject>()){
			StartCoroutine(PoolAfter(duration));
		}
	}

	public void Stop(){
		foreach(ParticleSystem p in particles){
			p.Stop(false);
		}
		StopAllCoroutines();
	}

	// emit from the ship's hull shape
	public void SetShip(Ship ship){
		foreach(ParticleSystem p in particles){
			ParticleSystem.ShapeModule shape = p.shape;
			shape.mesh = ship.hull.mesh;
		}
	}

	IEnumerator PoolAfter(float t){
		yield return new WaitForSeconds(t);
		Stop();
		GetComponent<PoolObject>().Pool();
	}
}
