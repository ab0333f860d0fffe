/*
 * Fades a fullscreen GUITexture curtain to or from black by playing a named clip on the required
 * Animation component. The clip's time is driven by hand from real time, so the fade runs at
 * normal speed even when Time.timeScale is zero. FadeToBlack switches the input blocker on before
 * the fade starts, while FadeFromBlack switches it off at once. Both raise the fading flag, and
 * PlayMonitor lowers it when the clip reaches its end. A newer fade takes over from one still running.
 */
using UnityEngine;
using System.Collections;
 
namespace Framework
{
	// Monoscript to fade screen in and out on command
	// Uses fullscreen GUITexture overlay and Animation component
	// Attach this to any object.
	[AddComponentMenu("Frame/Screen Overlay")]
	[RequireComponent(typeof(Animation))]
	[RequireComponent(typeof(GUITexture))]
	[RequireComponent(typeof(GUILayer))]
	[RequireComponent(typeof(Camera))]
	public class ScreenOverlay : MonoBehaviour
	{
		[SerializeField]
	    private AnimationClip _fadeToBlackClip;
		[SerializeField]
	    private AnimationClip _fadeFromBlackClip;	
		/// <summary>
		/// Must be assigned, since Awake and both fade methods call SetActive on it with no null
		/// check.
		/// </summary>
		public GameObject _inputBlocker;

		private bool _isFading;
		private int _fades;

		public Color Color
		{
			get { return GetComponent<GUITexture>().color; }
			set { GetComponent<GUITexture>().color = value; }
		}
		
		public void Awake()
		{
        	// Set texture onscreen to act as curtain
			if (GetComponent<GUITexture>().texture == null)
			{
				// With no texture assigned, a 1x1 texture becomes the curtain; Apply with
				// makeNoLongerReadable true uploads it and frees the CPU copy.
				Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
				texture.Apply(false, true);
				GetComponent<GUITexture>().texture = texture;
			}
			_inputBlocker.SetActive(false);
		}

		public void Start()
		{
			GetComponent<GUITexture>().pixelInset = new Rect(0, 0, Screen.width, Screen.height);
		}
		
		public void Update()
		{
			// Optimization: disable when not visible
			GetComponent<GUITexture>().enabled= !Mathf.Approximately(GetComponent<GUITexture>().color.a, 0);
		}

        public bool IsFading()
        {
            return _isFading;
        }
		
		public Coroutine FadeToBlack(float delay)
		{
			_isFading = true;
			_inputBlocker.SetActive(true);

			return StartCoroutine(PlayMonitor(_fadeToBlackClip.name, delay));
		}
		
        public Coroutine FadeFromBlack(float delay)
        {
			_isFading = true;
			_inputBlocker.SetActive(false);
            return StartCoroutine(PlayMonitor(_fadeFromBlackClip.name, delay));
        }

		private IEnumerator PlayMonitor(string name, float delay)
		{
			int fade = ++_fades;
			if (delay > 0)
			{
				// WaitForSeconds uses scaled time, so the delay stretches with Time.timeScale and
				// does not end while it is zero, unlike the fade itself.
				yield return new WaitForSeconds(delay);
			}
			// A newer fade has started: it alone plays, stops the clip and lowers the flag.
			if (fade != _fades)
				yield break;

			// Play animation
			GetComponent<Animation>().Play(name);
			AnimationState state = GetComponent<Animation>()[name];
			// Speed zero stops Unity from advancing the state, so the loop below is the only thing
			// that moves it.
			state.speed = 0;
			float startTime = Time.realtimeSinceStartup;

			while (fade == _fades)
			{
				if (state.time >= state.length)
				{
					state.time = state.length;
					GetComponent<Animation>().Stop();

					_isFading = false;
					break;
				}
				state.time = Time.realtimeSinceStartup - startTime;
				yield return null;
			}
		}
	}
}
