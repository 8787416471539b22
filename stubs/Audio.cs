// A plain stand-in for the Unity engine: audio. Nothing is heard; the values that are set are kept.

namespace UnityEngine
{
	/// A sound asset (blank).
	public class AudioClip : Object
	{
	}

	/// Plays a clip; here it only keeps its settings and whether it was told to play.
	public class AudioSource : Behaviour
	{
		private bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; }
		public bool loop { get; set; }

		/// True from Play until Stop (a clip never ends by itself here).
		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	/// The listener that hears audio sources.
	public class AudioListener : Behaviour
	{
	}
}
