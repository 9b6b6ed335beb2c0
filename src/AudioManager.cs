/*
 * Plays music and sound effects through assigned AudioSources, with every play gated on
 * MenuManager.instance.sound equal to 1. A static instance lets other scripts reach it. Most short
 * effects go through PlayOneShot so they overlap on a shared source. Effects that assign a clip
 * and call Play restart their source instead. Brick and side-bounce sounds are throttled to one
 * per 0.1 seconds.
 */
using UnityEngine;
using DG.Tweening;
public class AudioManager : MonoBehaviour {

	public static AudioManager instance;

	public AudioClip menuMusic;
	public AudioClip gameMusic;
	public AudioClip click;
	public AudioClip levelCompleted;
	public AudioClip levelFailed;
	public AudioClip sideBounce;
	public AudioClip paddleBounce;
	public AudioClip brickBreak;
	public AudioClip fallingElementCatch;
	public AudioClip bomb;
	public AudioClip ballReleased;
	public AudioClip ballLost;
	public AudioClip ballSpawn;
	public AudioClip popupOpen;
	public AudioClip lightning;
	public AudioSource musicAudioSource;
	public AudioSource soundsAudioSource;
	public AudioSource sideBumperAudioSource;
	public AudioSource fallingElementCatchAudioSource;
	public AudioSource brickBreakAudioSource1;
	public AudioSource brickBreakAudioSource2;
	public AudioSource brickBreakAudioSource3;
	public AudioSource brickBreakAudioSource4;
	public AudioSource commonOneShootAudioSource;
	public float lowPitchRange = .96f; 
	public float highPitchRange = 1.04f;
	private float lastBrickSoundPlayedAt;
	private float lastSideBounceSoundPlayedAt;
	void Awake ()
	{
		if (instance == null) 
		{
			instance = this;
		}
		else
		{
			// The older instance's GameObject is destroyed at once, so the newest AudioManager to
			// wake becomes the instance.
			DestroyImmediate (instance.gameObject);
			instance = this;
		}
	}

	public void Click()
	{
		// The clip is set even when sound is off. Play then restarts the source, cutting off any
		// click still playing.
		soundsAudioSource.clip = click;
		if (MenuManager.instance.sound == 1)
		{
			soundsAudioSource.Play();
		}
	}

	public void PopupOpen()
	{
		if (MenuManager.instance.sound == 1)
		{
			// PlayOneShot mixes over whatever the source is already playing and leaves its clip
			// unchanged.
			commonOneShootAudioSource.PlayOneShot(popupOpen);
		}
	}
	
	public void BallLost()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot(ballLost);
		}
	}

	public void Win()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot (levelCompleted);
		}
	}

	public void BallSpawn()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot(ballSpawn);
		}
	}

	public void Lose()
	{
		soundsAudioSource.clip = levelFailed;
		if (MenuManager.instance.sound == 1)
		{
			soundsAudioSource.Play();
		}
	}

	public void FallingElementCatch()
	{
		fallingElementCatchAudioSource.clip = fallingElementCatch;
		if (MenuManager.instance.sound == 1)
		{
			fallingElementCatchAudioSource.Play();
		}
	}

	public void PaddleBounce()
	{
		soundsAudioSource.clip = paddleBounce;
		if (MenuManager.instance.sound == 1)
		{
			// With the defaults the pitch falls between 0.96 and 1.04. It stays set on
			// soundsAudioSource for its later Play calls.
			float pitch = Random.Range(lowPitchRange, highPitchRange);
			soundsAudioSource.pitch = pitch;
			soundsAudioSource.Play();
		}
	}

	public void Lightning()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot (lightning);
		}
	}

	public void Bomb()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot (bomb);
		}
	}

	public void BallReleased()
	{
		if (MenuManager.instance.sound == 1)
		{
			commonOneShootAudioSource.PlayOneShot (ballReleased);
		}
	}

	/// <summary>
	/// Returns the first of the four brick sources that is not playing, or the fourth when all are
	/// busy.
	/// </summary>
	AudioSource GetNotPlayingAudioSource()
	{
		if (!brickBreakAudioSource1.isPlaying)
			return brickBreakAudioSource1;
		if (!brickBreakAudioSource2.isPlaying)
			return brickBreakAudioSource2;
		if (!brickBreakAudioSource3.isPlaying)
			return brickBreakAudioSource3;
		return brickBreakAudioSource4;
	}

	public void BrickBreak()
	{
		// If the last brick sound was at 2.00 seconds, a call at 2.05 is skipped and one at 2.11
		// plays.
		if (MenuManager.instance.sound == 1 && lastBrickSoundPlayedAt + 0.1f < Time.time)
		{
			brickBreakAudioSource1.PlayOneShot(brickBreak);
			lastBrickSoundPlayedAt = Time.time;
		}
	}

	public void SideBounce()
	{
		// Uses the same 0.1 second throttle with its own timestamp, and gives each bounce a random
		// pitch on the side bumper source.
		if (MenuManager.instance.sound == 1 && lastSideBounceSoundPlayedAt + 0.1f< Time.time)
		{
			float pitch = Random.Range(lowPitchRange, highPitchRange);
			sideBumperAudioSource.pitch = pitch;
			sideBumperAudioSource.PlayOneShot(sideBounce);
			lastSideBounceSoundPlayedAt = Time.time;
		}
	}

	public void StartMusic()
	{
		// The game track is set to loop. With sound off it is assigned but not started.
		musicAudioSource.loop = true;
		musicAudioSource.clip = gameMusic;
		if (MenuManager.instance.sound == 1)
		{
			musicAudioSource.Play();
		}
	}

	public void StopMusic()
	{
		musicAudioSource.Stop();
	}

	public void StopAllSounds()
	{
		// Only these two sources stop. One-shots on the other sources play to their end.
		musicAudioSource.Stop();
		soundsAudioSource.Stop();
	}
}
