/*
 * Serializable pairing of an audio clip with a volume kept to 0–1 in the Inspector, defaulting to
 * 1.
 */
using UnityEngine;

namespace Framework
{
	[System.Serializable]
	public class AudioClipInfo : IAudioClipInfo
	{
		[SerializeField]
		private AudioClip _clip;
		public AudioClip Clip { get { return _clip; } }

		[SerializeField, Range(0f, 1f)]
		private float _volume = 1f;
		public float Volume { get { return _volume; } }
	}
}
