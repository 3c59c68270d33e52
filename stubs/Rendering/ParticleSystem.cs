// Stand-in for UnityEngine's ParticleSystem: settings, play state and a count of emitted particles; nothing simulated or drawn.
using System;

namespace UnityEngine {
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public sealed class ParticleSystem : Component {
		public Color startColor = Color.white;
		public float startSize = 1f;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
		public bool enableEmission = true;
		Mesh shapeMesh;
		bool playing;
		int count;

		// Particles emitted since the last Clear, up to maxParticles (they never die: nothing is simulated).
		public int particleCount { get { return count; } }

		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { Each(withChildren, ps => ps.playing = true); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Each(withChildren, ps => ps.playing = false); }
		public void Clear(bool withChildren) { Each(withChildren, ps => ps.count = 0); }

		public void Emit(int count) { this.count = Math.Min(maxParticles, this.count + Math.Max(0, count)); }
		/// <summary>
		/// The parameters are ignored in this stub, which only counts the particles; Unity emits
		/// them with the position, velocity, size, lifetime and colour they set.
		/// </summary>
		public void Emit(EmitParams emitParams, int count) { Emit(count); }

		void Each(bool withChildren, Action<ParticleSystem> action) {
			action(this);
			if (!withChildren) return;
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) if (ps != this) action(ps);
		}

		public struct EmitParams {
			public Vector3 position;
			public Vector3 velocity;
			public float startSize;
			public float startLifetime;
			public Color32 startColor;
		}

		public struct EmissionModule {
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled { get { return system.enableEmission; } set { system.enableEmission = value; } }
		}

		public struct ShapeModule {
			readonly ParticleSystem system;
			internal ShapeModule(ParticleSystem system) { this.system = system; }
			public Mesh mesh { get { return system.shapeMesh; } set { system.shapeMesh = value; } }
		}
	}
}
