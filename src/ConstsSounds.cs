/*
 * Plays sound effects at world positions through AudioSource instances from GamePrefabBatcher,
 * picking eat, shoot, hit and death clips at random from serialized lists. Start publishes the
 * static instance and builds the pools, so the play methods need it to have run. Shoot sounds and
 * the volume overload of playSound go through a per-clip buffer: the first request records
 * position and volume, repeats of that clip before its delay ends only raise a count, and Update
 * plays each expired entry once and drops it. Mute state lives in PlayerPrefsHandler and also
 * drives the button sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ConstsSounds : MonoBehaviour
{
	[SerializeField] private List<AudioClip> eatSounds = new List<AudioClip>();
	[SerializeField] private List<AudioClip> shootSounds = new List<AudioClip>();
	[SerializeField] private List<AudioClip> deathSounds = new List<AudioClip>();
	[SerializeField] private List<AudioClip> hitSounds = new List<AudioClip>();

	[SerializeField] private Sprite mutedSprite;
	[SerializeField] private Sprite unMutedSprite;
	[SerializeField] private Image muteButtonImage;

	[SerializeField] private GameObject AudioSourcePrefab;

	private RandomPool<AudioClip> eatSoundPool;
	private RandomPool<AudioClip> shootSoundPool;
	private RandomPool<AudioClip> deathSoundPool;
	private RandomPool<AudioClip> hitSoundPool;

	private float volume;

	public static ConstsSounds instance;

	private Dictionary<AudioClip, BufferedSound> currentlyBuffered = new Dictionary<AudioClip, BufferedSound>();
	/// <summary>
	/// Times are in milliseconds: DateTime ticks are 100 ns, so dividing by 10000 converts them,
	/// and expired() turns true once waitTime ms have passed since construction.
	/// </summary>
	private class BufferedSound
	{
		long waitTime;
		long startTime;
		public float volume;
		public int count;
		public Vector3 pos = new Vector3();

		public BufferedSound(long wait, float volume, Vector3 pos)
		{
			this.pos = pos;
			this.volume = volume;
			waitTime = wait;
			startTime = System.DateTime.Now.Ticks/10000;
		}

		public bool expired()
		{
			return startTime + waitTime < System.DateTime.Now.Ticks/10000;
		}
	}

	// Use this for initialization
	void Start ()
	{
		instance = this;
		eatSoundPool = new RandomPool<AudioClip>(eatSounds);
		shootSoundPool = new RandomPool<AudioClip>(shootSounds);
		deathSoundPool = new RandomPool<AudioClip>(deathSounds);
		hitSoundPool = new RandomPool<AudioClip>(hitSounds);
		SetMute(!PlayerPrefsHandler.getIsSoundEnabled());
	}

	private void SetMute(bool isMuted)
	{
		PlayerPrefsHandler.setIsSoundEnabled(!isMuted);
		muteButtonImage.sprite = !PlayerPrefsHandler.getIsSoundEnabled() ? mutedSprite : unMutedSprite;
	}

	public void toggleMute()
	{
		// Passing the current enabled flag as isMuted flips it, so an enabled sound becomes muted
		// and a muted one becomes enabled.
		SetMute(PlayerPrefsHandler.getIsSoundEnabled());
		volume = PlayerPrefsHandler.getIsSoundEnabled() ? 1 : 0;
	}

	void Update()
	{
		// Expired keys are collected first and removed after the loop, because removing from a
		// Dictionary while enumerating it throws.
		List<AudioClip> removeAfter = new List<AudioClip>();
		foreach (var each in currentlyBuffered)
		{
			if (each.Value.expired())
			{
				playSoundUnBuffered(each.Key, each.Value.pos, each.Value.volume);
				removeAfter.Add(each.Key);
			}
		}
		foreach (var each in removeAfter)
		{
			currentlyBuffered.Remove(each);
		}
	}

	public void playEatSound(Transform t, float volume)
	{
		playSoundUnBuffered(eatSoundPool.getItem(), t.position, volume);
	}

	public void playShootSound(Transform t, float volume)
	{
		// With a 200 ms window, rapid shots of the same clip collapse into one playback using the
		// first call's position and volume.
		playBufferedSound(shootSoundPool.getItem(), t.position, volume, 200);
	}

	public void playHitSound(Transform t, float volume)
	{
		playSoundUnBuffered(hitSoundPool.getItem(), t.position, volume);
	}

	public void playDeathSound(Transform t, float volume)
	{
		playSoundUnBuffered(deathSoundPool.getItem(), t.position, volume);
	}

	public void playBufferedSound(AudioClip ac, Vector3 pos, float volume, long waitTime)
	{
		if (!currentlyBuffered.ContainsKey(ac))
		{
			currentlyBuffered.Add(ac, new BufferedSound(waitTime, volume, pos));
		}
		else
		{
			// Later requests inside the window keep the position and volume of the first request.
			currentlyBuffered[ac].count++;
		}
	}

	public void playSoundUnBuffered(AudioClip ac, Vector3 pos, float volume)
	{
		StartCoroutine(startSound(ac, pos, volume));
	}

	public void playSound(AudioClip ac, Vector3 pos, float volume)
	{
		playBufferedSound(ac, pos, volume, 50);
	}

	public void playSound(AudioClip ac, Vector3 pos)
	{
		StartCoroutine(startSound(ac, pos, 1));
	}

	IEnumerator startSound(AudioClip ac, Vector3 pos, float volume)
	{
		// Checked only when the coroutine starts, so muting does not cut off sounds that are
		// already playing.
		if (!PlayerPrefsHandler.getIsSoundEnabled()) yield break;
		GameObject prefab = GamePrefabBatcher.GetInstance(AudioSourcePrefab,
			Consts.instance.Entities.transform, pos);
		AudioSource audiSource = prefab.GetComponent<AudioSource>();
		audiSource.clip = ac;
		audiSource.volume = volume;
		audiSource.Stop();
		audiSource.Play();
		// The instance is released through GamePrefabBatcher once the clip's full length has
		// elapsed.
		yield return new WaitForSeconds(ac.length);
		GamePrefabBatcher.Destroy(prefab);
	}
}
