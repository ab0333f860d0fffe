/*
 * Provides a generic app singleton base that loads and saves the game, tracks a persistent user
 * id, records app versions and runs faded scene loads. LoadGame reads the main save and three
 * alternate locations, keeps the one with the highest stored XP level and passes its root to the
 * overridable Load, or calls NewGame when nothing is readable; only after that will SaveGame
 * write. Save files are encrypted with a key derived from the user id that Awake restores from the
 * keychain or generates. Scene loads run as coroutines that share the overlay, the loading
 * indicator and the additive-scene counter, and finish only once additive loads and the
 * ExtraLoading flag have cleared.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelneDor.Core;
using TelneDor.Util;

namespace Framework
{
	/// <summary>
	/// The constraint makes T the concrete subclass, so AutoLoadSingleton&lt;T&gt;.Instance used by
	/// the static members below is that subclass instance.
	/// </summary>
	public abstract class AppBase<T> : AutoLoadManager<T> where T : AppBase<T>
	{
	#region Events
		/// <summary>
		/// Raised with the new id each time the UserId setter runs; ids read back in Awake bypass
		/// the setter and do not raise it.
		/// </summary>
		public static event Action<string> OnUserIdChanged;
	#endregion

	#region Inspector Settings
		[SerializeField] private ScreenOverlay			_screenOverlay;
		[SerializeField] private string					_emptySceneName = "EmptyScene";
		[SerializeField] private GameObject				_loadingIndicator;						// on-screen 'loading' graphic
		[SerializeField] private Shader[]				_warmupShaders;							// list of shaders to warm-up
	#endregion

	#region Fields
		private string									_userId;
		/// <summary>
		/// True from the first step of LoadSceneAsyncInternal until its last step, and exposed
		/// through ChangingScene.
		/// </summary>
		protected bool									_changingScene							= false;
		/// <summary>
		/// Counts additive loads started but not yet finished; the main scene load and the initial
		/// fade both wait for it to reach zero.
		/// </summary>
		protected int									_additiveScenesLoading					= 0;
		protected bool									_shadersWarmedup						= false;
		protected bool									_useTouchControls						= true;
		protected string								_version;
		/// <summary>
		/// The LastRunVersion value read from PlayerPrefs before Awake overwrites it;
		/// HasBuildChangedImpl compares against this.
		/// </summary>
		protected string								_lastRunVersion;
		protected string								_previousVersion;
		protected bool									_extraLoading							= false;

		/// <summary>
		/// Static, so these flags span the process; SaveGame refuses to write while _forceQuit is
		/// set or before LoadGame has finished.
		/// </summary>
		private static bool								_forceQuit								= false;
		private static bool								_loaded									= false;
	#endregion

	#region User Properties
		public string									UserId
		{
			get { return _userId; }
			// Every assignment through here writes the id to the keychain and notifies
			// OnUserIdChanged subscribers.
			private set
			{
				_userId = value;
				KeychainAccess.SetKeychainString(_userId);
				if (OnUserIdChanged != null) OnUserIdChanged(_userId);
			}
		}
	#endregion

	#region Delegates
		private Action									_levelLoadedCallback;	
		private static byte[]							DefaultSaveGameKey						= new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
	#endregion

	#region Load/Save Properties
		/// <summary>
		/// Key used for both reading and writing saves: DefaultSaveGameKey when the singleton has
		/// no user id, otherwise one derived from it by SaveGameKeyFromUserId.
		/// </summary>
		private static byte[]							SaveGameKey
		{
			get
			{
				if (string.IsNullOrEmpty(AutoLoadSingleton<T>.Instance.UserId))
				{
					return DefaultSaveGameKey;
				}
				else
				{
					return SaveGameKeyFromUserId(AutoLoadSingleton<T>.Instance.UserId);
				}
			}
		}
		
		protected static string							InternalFilePath	{ get { return Path.Combine(FileSystemFinder.InternalDataPath, "savegame"); } }
		protected static string							ExampleFilePath		{ get { return Path.Combine(Application.dataPath, "Datas/savegame"); } }
		protected static string							ExternalFilePath	{ get { return Path.Combine(FileSystemFinder.ExternalDataPath, "savegame"); } }
		protected static string							TraditionalFilePath	{ get { return Path.Combine(FileSystemFinder.TraditionalDataPath, "savegame"); } }
		protected static string							SaveFilePath		{ get { return Path.Combine(FileSystemFinder.GetFilePath(), "savegame"); } }
	#endregion

		/// <summary>
		/// Maps each enum key to the object stored under that key in the save root; the base
		/// returns an empty dictionary, so subclasses override it to take part in Load and Save.
		/// </summary>
		protected virtual Dictionary<Enum, ISaveable>	Saveables { get { return new Dictionary<Enum, ISaveable>(); } }

		/// <summary>
		/// Lets other code hold the loading screen open, because LoadSceneAsyncInternal keeps
		/// waiting while this reads true.
		/// </summary>
		public static bool								ExtraLoading
		{
			get { AppBase<T> app = AutoLoadSingleton<T>.Instance; return app.GetExtraLoading(); }
			set { AppBase<T> app = AutoLoadSingleton<T>.Instance; app.SetExtraLoading(value); }
		}

		// ------------------------------------------------------------------------
		// Load/Save
		// ------------------------------------------------------------------------

		protected void									LoadGame()
		{
			SaveDocument saveDocument = GetDocumentFromPath(SaveFilePath);

			// Indexes 0, 1 and 2 pick the internal, external and traditional locations; the main
			// save is appended afterwards so all four compete.
			List<SaveDocument> candidates = Enumerable.Range(0, 3).Select(index =>
			{
				string filePath = index == 0 ? InternalFilePath : (index == 1 ? ExternalFilePath : TraditionalFilePath);
				return GetDocumentFromPath(filePath);
			}).ToList();

			candidates.Add(saveDocument);
			// Ordered by stored XP level, highest first.
			var sorted = candidates.Compact().OrderByDescending(document => GetPlayerLevel(document.Root));
			SaveDocument newDocument = sorted.FirstOrDefault();

			// Check if it has a higher player level
			if (GetPlayerLevel(DocRoot(newDocument)) > GetPlayerLevel(DocRoot(saveDocument)))
			{
				// The comparison is strict, so on a tie the main save wins, and a missing document
				// counts as level -1. Example: main file at level 5 and an external copy at level
				// 7 loads the external copy.
				saveDocument = newDocument;
			}

			// With no readable document anywhere, the subclass's NewGame is called instead of
			// Load.
			if (saveDocument != null)
			{
				AutoLoadSingleton<T>.Instance.Load(saveDocument.Root, saveDocument);
			}
			else
			{				
				string iosFile = SaveFilePath + ".bin";
				bool iosSaveFileExists = File.Exists(iosFile);
				bool defaultPrefsFileExists = PlayerPrefs.HasKey("TotalSessionTimes");

				if(iosSaveFileExists || defaultPrefsFileExists)
				{
					AutoLoadSingleton<T>.Instance.NewGame();
				}
				else
				{
					AutoLoadSingleton<T>.Instance.NewGame();
				}
			}
			
			// Set on both paths, which enables SaveGame from here on.
			_loaded = true;
		}

		/// <summary>
		/// Entries whose key is absent from the root are skipped, so a save lacking some saveable
		/// still loads.
		/// </summary>
		protected virtual void							Load(SaveObject root, SaveDocument saveDocument)
		{
			if (root.Has("CustomPrefs"))
			{
				CustomPrefs.Load(root["CustomPrefs"]);
			}

			foreach (KeyValuePair<Enum, ISaveable> item in Saveables.Compact())
			{
				if (root.Has(item.Key))
				{
					item.Value.Load(root[item.Key], saveDocument);
				}
			}
		}

		protected virtual void							NewGame()
		{
		}

		private static SaveDocument						GetDocumentFromPath(string path)
		{
			// A document that does not load with the user-derived key is retried with
			// DefaultSaveGameKey, so files written while UserId was empty stay readable after one
			// is set.
			return SaveDocument.Load(path, SaveGameKey) ?? SaveDocument.Load(path, DefaultSaveGameKey);
		}

		public static SaveObject							DocRoot(SaveDocument saveDocument)
		{
			if (saveDocument != null)
			{
				return saveDocument.Root;
			}

			return null;
		}

		/// <summary>
		/// Returns -1 when the document, its UserProfile object or the XPLevel entry is missing, so
		/// any stored level of 0 or more outranks such a file in LoadGame.
		/// </summary>
		protected static int								GetPlayerLevel(SaveObject save)
		{
			if (save == null)
				return -1;
			if (!save.Has("UserProfile"))
				return -1;

			SaveObject child = save["UserProfile"] as SaveObject;
			if (!child.Has("XPLevel"))
				return -1;

			return (int)child["XPLevel"];
		}

		public static bool									SaveGame()
		{
			// Keeps a state that was never loaded from being written over the save file.
			if (_forceQuit || !_loaded)
			{
				return false;
			}
			
			SaveDocument saveDocument = CreateGameSaveDocument();
			return saveDocument.Save(SaveFilePath, SaveGameKey);
		}

		private static SaveDocument							CreateGameSaveDocument()
		{
			SaveDocument saveDocument = new SaveDocument();
			saveDocument.Version = 0;

			AutoLoadSingleton<T>.Instance.Save(saveDocument.Root, saveDocument);
			return saveDocument;
		}

		/// <summary>
		/// Keys written here must match the ones Load checks; UseTouchControl and BuildNumber are
		/// stored alongside the saveables.
		/// </summary>
		private void										Save(SaveObject saveObject, SaveDocument saveDocument)
		{
			saveObject["CustomPrefs"] = CustomPrefs.Save();
			foreach (KeyValuePair<Enum, ISaveable> item in Saveables.Compact())
			{
				saveObject[item.Key] = item.Value.Save(saveDocument);
			}
			
			saveObject["UseTouchControl"] = _useTouchControls;
			saveObject["BuildNumber"] = BuildInfo.BuildNumber;
		}
		
		// ------------------------------------------------------------------------		
		// User management
		// ------------------------------------------------------------------------		
		
		private static string		GetUniqueUserId()
		{
			// Format N gives 32 hex digits without dashes, which the Guid constructor in
			// SaveGameKeyFromUserId parses back.
			return Guid.NewGuid().ToString("N");
		}
		
		public static void			SetUserId(string userId)
		{
			AutoLoadSingleton<T>.Instance.UserId = userId;
		}

		private static string		TryRestoreUserId()
		{
			string userId = string.Empty;
			return userId;
		}

		/// <summary>
		/// Parses the id as a GUID and XORs its 16 bytes with DefaultSaveGameKey byte by byte, with
		/// Math.Min keeping the index inside the key. An id that is not a valid GUID throws, is
		/// caught, and yields DefaultSaveGameKey.
		/// </summary>
		private static byte[]		SaveGameKeyFromUserId(string userId)
		{
			try
			{
				Guid save = new Guid(userId);
				byte[] bytes = save.ToByteArray();
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] ^= DefaultSaveGameKey[Math.Min(i, DefaultSaveGameKey.Length - 1)];
				}
				return bytes;
			}
			catch {}

			return DefaultSaveGameKey;
		}
		
		// ------------------------------------------------------------------------
		// Extra Loading
		// ------------------------------------------------------------------------		

		private void								SetExtraLoading(bool value)
		{
			_extraLoading = value;
		}

		private bool								GetExtraLoading()
		{
			return _extraLoading;
		}

		// ------------------------------------------------------------------------
		// Load Scene/Additive Scene
		// ------------------------------------------------------------------------
		
		protected bool								ChangingScene { get { return _changingScene; } }

		// ------------------------------------------------------------------------
		// App Version Info
		// ------------------------------------------------------------------------
		
		public static string						BuildNumber
		{
			get { return TelneDor.Core.BuildInfo.BuildNumber; }
		}

		public static ScreenOverlay					ScreenOverlay
		{
			get { AppBase<T> app = AutoLoadSingleton<T>.Instance; return app.GetScreenOverlay(); }
		}

		private ScreenOverlay						GetScreenOverlay()
		{
			return _screenOverlay;
		}

		public static bool							HasBuildNumberChanged
		{
			get { AppBase<T> app = AutoLoadSingleton<T>.Instance; return app.HasBuildChangedImpl; }
		}

		public bool									HasBuildChangedImpl
		{
			// Stays true for the whole session after an update, because _lastRunVersion keeps the
			// value read before Awake stored the new one.
			get { return _version != _lastRunVersion; }
		}

		public string								PreviousVersion
		{
			get { return _previousVersion; }
		}

		// ------------------------------------------------------------------------
		// Audio Stuff
		// ------------------------------------------------------------------------

		protected bool								IsAudioMuted
		{
			get { return false;	}
		}

		// ------------------------------------------------------------------------
		// Application flow control
		// ------------------------------------------------------------------------

		public static void							Quit(bool fadeOut = true)
		{
			// With fadeOut, DoQuitFade runs on the singleton and quits after a one-second fade to
			// black.
			if (!fadeOut)
			{
				Application.Quit();
			}
			else
			{
				AppBase<T> script = AutoLoadSingleton<T>.Instance;
				script.QuitFade();
			}
		}

		private void								QuitFade()
		{
			StartCoroutine(DoQuitFade());
		}

		private IEnumerator							DoQuitFade()
		{
			yield return _screenOverlay.FadeToBlack(1.0f);
			Application.Quit();
		}		

		protected Coroutine							LoadSceneAsync(string scene, System.Action Loaded = null, System.Action<float> progress = null, bool unloadCureentFirst = false, bool fadeOut = true, float fadeOutDelay = 0.0f, bool fadeIn = true)
		{
			AppBase<T> script = AutoLoadSingleton<T>.Instance; return script.StartLoadSceneAsync(scene, Loaded, progress, unloadCureentFirst, fadeOut, fadeOutDelay, fadeIn);
		}

		/// <summary>
		/// The returned Coroutine can be yielded to wait for this one scene.
		/// </summary>
		public static Coroutine						LoadSceneAdditiveAsync(string scene)
		{
			AppBase<T> script = AutoLoadSingleton<T>.Instance; return script.StartLoadAdditiveAsync(scene);
		}

		private Coroutine							StartLoadAdditiveAsync(string scene)
		{
			// Incremented before the coroutine starts, so a main load checking the counter in the
			// same frame already counts this scene.
			_additiveScenesLoading++;
			return StartCoroutine(LoadSceneAdditiveAsyncInternal(scene));
		}

		private IEnumerator							LoadSceneAdditiveAsyncInternal(string scene)
		{
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
			_additiveScenesLoading--;
		}

		private Coroutine							StartLoadSceneAsync(string scene, System.Action loaded, System.Action<float> progress, bool unloadCureentFirst, bool fadeOut, float fadeOutDelay, bool fadeIn)
		{
			return StartCoroutine(LoadSceneAsyncInternal(scene, loaded, progress, unloadCureentFirst, fadeOut, fadeOutDelay, fadeIn));
		}

		/// <summary>
		/// Fades to black, loads the scene with activation held back while reporting progress,
		/// activates it under a black overlay, runs the loaded callback, unloads unused assets,
		/// waits for additive scenes and ExtraLoading, then fades back in.
		/// </summary>
		private IEnumerator							LoadSceneAsyncInternal(string scene, System.Action loaded, System.Action<float> progress, bool unloadCureentFirst, bool fadeOut, float fadeOutDelay, bool fadeIn)
		{
			_changingScene = true;
			
			// Saved so it can be restored at the end; loading runs at BelowNormal while the fade
			// plays and at High once the indicator is shown.
			ThreadPriority oldBackgroundPriority = Application.backgroundLoadingPriority;
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

			/// Smooth screen fade
			bool waitingFadeout = false;

			// Unloading first waits for the whole fade before loading starts; otherwise the fade
			// runs alongside the load and is polled through waitingFadeout.
			if (unloadCureentFirst)
			{
				if (fadeOut)
				{
					yield return _screenOverlay.FadeToBlack(fadeOutDelay);
				}
				_screenOverlay.Color = Color.black;
			}
			else
			{
				if (fadeOut)
				{
					_screenOverlay.FadeToBlack(fadeOutDelay);
					waitingFadeout = true;
				}
				else
				{
					_loadingIndicator.SetActive(true);
					
					Application.backgroundLoadingPriority = ThreadPriority.High;
				}
			}
			
			/// Start actual loading
			_levelLoadedCallback	= loaded;
			AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene);
			// With activation held back, Unity stops progress at 0.9, which is why the loop below
			// ends there rather than at 1.0.
			operation.allowSceneActivation = false;
			
			/// Update callback with decent granularity
			float lastProgress = 0.0f;
			float newProgress = 0.0f;
			while (newProgress < 0.9f)
			{
				newProgress = operation.progress;
				// The progress callback fires only when the value changes, not every frame.
				if (newProgress != lastProgress)
				{
					if (progress != null) progress(newProgress);
					lastProgress = newProgress;
				}

				if (waitingFadeout && !_screenOverlay.IsFading()) {
					waitingFadeout = false;
					_loadingIndicator.SetActive(true);
					
					Application.backgroundLoadingPriority = ThreadPriority.High;
				}
				
				yield return null;
			}

			if (waitingFadeout) {
				while (_screenOverlay.IsFading()) {
					yield return null;
				}
			}

			_loadingIndicator.SetActive(true);
			
			Application.backgroundLoadingPriority = ThreadPriority.High;
			
			// Forcing the overlay black before activation keeps the new scene hidden until
			// FadeFromBlack runs below.
			if (fadeIn)
			{
				_screenOverlay.Color = Color.black;
			}

			operation.allowSceneActivation = true;
			yield return operation;
			
			// The callback sits in a field until activation completes and is cleared afterwards.
			if (_levelLoadedCallback != null)
			{
				_levelLoadedCallback();
			}
			_levelLoadedCallback = null;
			
			yield return Resources.UnloadUnusedAssets();
			yield return null;

			/// On the next frame get additive scenes in
			while (true)
			{
				// Waits for every additive load, including any the new scene or the loaded
				// callback started, and for ExtraLoading to clear before reporting 1.0.
				if (_additiveScenesLoading <= 0 && !ExtraLoading)
				{
					_WarmupShaders();
					
					if (progress != null) progress(1.0f);
					break;
				}
				yield return null;
			}
			
			_loadingIndicator.SetActive(false);
			
			// This fade is awaited, so priority is restored and _changingScene cleared only after
			// it finishes.
			if (fadeIn)
				yield return _screenOverlay.FadeFromBlack(0.0f);
			
			Application.backgroundLoadingPriority = oldBackgroundPriority;

			_changingScene = false;
		}

		private void								_WarmupShaders()
		{
			// The flag makes this run only once per app instance.
			if (_shadersWarmedup)
				return;
			
			_shadersWarmedup = true;
		}
		
		protected override void						Awake()
		{
			base.Awake();

			/// Turn off Unity's GUILayout
			useGUILayout = false;

			// Version stuff
			this._version = Application.version;
			// The default applies on a first run, so a fresh install records PreviousVersion as
			// that default. Example: last run 1.2, now 1.3 gives PreviousVersion 1.2 and
			// LastRunVersion 1.3; the next 1.3 launch reads PreviousVersion back as 1.2.
			this._lastRunVersion = PlayerPrefs.GetString("LastRunVersion", "< 1.0.0");
			if (this._lastRunVersion != this._version)
			{
				this._previousVersion = this._lastRunVersion;
				PlayerPrefs.SetString("PreviousVersion", _previousVersion);
				PlayerPrefs.SetString("LastRunVersion", this._version);
			}
			else
			{
				this._previousVersion = PlayerPrefs.GetString("PreviousVersion");
			}
			
			/// Track user
			if (string.IsNullOrEmpty(_userId))
				_userId = KeychainAccess.GetKeychainString();
			// Ids restored into the field directly cause no keychain write or event; only a newly
			// generated id goes through SetUserId.
			if (string.IsNullOrEmpty(_userId))
			{
				_userId = TryRestoreUserId();
			}
			if (string.IsNullOrEmpty(_userId))
			{
				SetUserId(GetUniqueUserId());
			}
			
			// Flushes the version keys set above.
			PlayerPrefs.Save();
		}

		protected void								InitialFadeFromBlack()
		{
			StartCoroutine(DelayFadeFromBlack());
		}

		private IEnumerator							DelayFadeFromBlack()
		{
			// Holds the initial fade until additive scenes started at launch have loaded.
			while (_additiveScenesLoading > 0)
				yield return null;
			
			_screenOverlay.FadeFromBlack(0.0f);
		}		
	}
}
