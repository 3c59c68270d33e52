/*
 * PlayAmbient and PlayCombat choose the current track and start it silent if it is not already
 * playing. Update fades each playing track toward full volume if it is current, or toward silence
 * if not, and stops it once it is silent.
 */
using UnityEngine;

/// <summary>
/// Plays the ambient or the combat track, fading from one to the other.
/// </summary>
[DisallowMultipleComponent]
public class MusicManager : MonoBehaviour
{
	public static MusicManager instance;

	public AudioSource ambient;
	public AudioSource combat;
	public float fadeTime = 2f;

	AudioSource current;

	void Awake()
	{
		instance = this;
	}

	public void PlayAmbient()
	{
		Play(ambient);
	}

	public void PlayCombat()
	{
		Play(combat);
	}

	void Play(AudioSource source)
	{
		if(current == source)
			return;

		current = source;
		if(source && !source.isPlaying)
		{
			source.volume = 0;
			source.Play();
		}
	}

	void Update()
	{
		Fade(ambient);
		Fade(combat);
	}

	void Fade(AudioSource source)
	{
		if(!source || !source.isPlaying)
			return;

		// Uses unscaled time, so fades still run while the game is paused; with fadeTime 2 a full
		// fade takes two seconds.
		source.volume = Mathf.MoveTowards(source.volume, source == current ? 1f : 0f, Time.unscaledDeltaTime / fadeTime);
		if(source != current && source.volume <= 0)
			source.Stop();
	}
}
