// Stand-in for Unity's built-in components and assets the game uses: Camera, Canvas, AudioSource, AudioClip,
// Sprite, SpriteRenderer, TextMesh, LineRenderer and ParticleSystem. Nothing is drawn or heard: AudioSource.Play
// prints the clip and volume, sprites and clips are blank placeholders with a name (and a rect or a length).
using System;
using System.Globalization;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor = 1;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AudioSource : Behaviour
	{
		float startedAt;
		float stoppedTime;

		public AudioClip clip;
		public float volume = 1;
		bool isPlaying;

		// Advances with game time while the clip plays.
		public float time
		{
			get { return isPlaying ? Time.time - startedAt : stoppedTime; }
			set { startedAt = Time.time - value; stoppedTime = value; }
		}

		public void Play()
		{
			Debug.Log(string.Format(CultureInfo.InvariantCulture, "Sound: {0} at volume {1:F2}", clip, volume));
			startedAt = Time.time;
			isPlaying = true;
		}

		public void Stop()
		{
			stoppedTime = 0;
			isPlaying = false;
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }

		public Sprite(string name, Rect rect)
		{
			this.name = name;
			this.rect = rect;
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public float offsetZ;
		public float characterSize = 1;
	}

	public class LineRenderer : Component
	{
		Vector3[] positions = new Vector3[0];

		public bool useWorldSpace = true;

		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class ParticleSystem : Component
	{
		bool emitting = true;

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public struct EmissionModule
		{
			ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
		}
	}
}
