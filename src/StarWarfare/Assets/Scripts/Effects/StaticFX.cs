using UnityEngine;

// The shared particle systems that ships emit into (sparks, flashes, debris, smoke...), under Game.
public class StaticFX : MonoBehaviour {
	public static StaticFX instance { get { return Game.staticFX; } }

	public ParticleSystem collisionSparks;
	public ParticleSystem collisionFlash;
	public ParticleSystem shockwave;
	public ParticleSystem largeFlash;
	public ParticleSystem distort;
	public ParticleSystem smoke;
	public ParticleSystem fire;
	public ParticleSystem flash;
	public ParticleSystem bits;

	// the sector is left behind: drop what was emitted in it
	public void OnPlayerWarpBegin(){
		foreach(ParticleSystem p in new ParticleSystem[] { collisionSparks, collisionFlash, shockwave, largeFlash, distort, smoke, fire, flash, bits }){
			if(p){
				p.Clear(false);
			}
		}
	}
}
