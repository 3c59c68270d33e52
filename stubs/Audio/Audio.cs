// Stand-in for UnityEngine's AudioSource, AudioClip and UnityEngine.Audio.AudioMixer: settings and play state kept, nothing heard.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class AudioClip : Object {
		float _length;
		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip._length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			return clip;
		}
	}

	public sealed class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1f;
		public bool mute;
		public bool loop;
		public float maxDistance = 500f;
		float _volume = 1f;
		bool playing;

		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		// True between Play and Stop while there is a clip (clips never end on their own).
		public bool isPlaying { get { return playing && clip != null; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		// False for a parameter never set.
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}
}
