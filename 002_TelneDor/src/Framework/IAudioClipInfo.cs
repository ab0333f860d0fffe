/*
 * An audio clip paired with a volume.
 */
using UnityEngine;

namespace Framework
{
	public interface IAudioClipInfo
	{
		AudioClip Clip { get; }
		float Volume { get; }
	}
}
