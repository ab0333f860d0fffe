/*
 * Picks a quality tier for the device and mirrors that tier's settings into public properties that
 * other code reads. Awake subscribes to remote config changes and calls SetupLevel. SetupLevel
 * runs AutoSetLevel, reads back the engine's quality index and lets ApplyLevel copy the matching
 * serialized Level. AutoSetLevel tries a saved preference first, then the remote device and
 * graphics rules, then a per-platform fallback. Update polls the engine index each frame, then
 * reapplies and raises LevelChanged when the index differs. After the tier values are copied, a
 * device blacklist and a per-model table can still force render effects off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelneDor;
using TelneDor.Services;
using UnityEngine;

public class Quality : MonoBehaviour
{
    /// <summary>
    /// Built on the first Android auto-set and shared by all instances. It maps an exact graphics
    /// device name to a bucket, 0 or 1, which SetAndroidQuality turns into quality index 2 or 1.
    /// </summary>
    private static Dictionary<string, int> Graphicsmap;
    /// <summary>
    /// Built on the first PerDeviceOverride call. A model mapped to 0 has DisableRenderEffects
    /// forced on after every ApplyLevel.
    /// </summary>
    private static Dictionary<string, int> DisableRenderEffectsMap;

    /// <summary>
    /// PlayerPrefs key for a saved quality index. When it is present, AutoSetLevel uses it and
    /// skips all detection. Nothing in this class writes it.
    /// </summary>
    private const string KeyQualityOptionsPlayerPrefs = "QualityOptions";

    /// <summary>
    /// Indexed by the engine's quality level through CurrentLevel, so it needs an entry for every
    /// index that can be set. For example, the default-platform index 4 needs at least five
    /// entries. The first entry is also read as the minimum tier.
    /// </summary>
    [SerializeField]
    private List<Level> _levels;

    /// <summary>
    /// Index of the last applied level. Update compares it with QualitySettings to detect changes
    /// made anywhere through the engine API.
    /// </summary>
    private int _level;

    /// <summary>
    /// Raised only from Update. The initial SetupLevel and remote-config reapplies do not raise it.
    /// </summary>
    public event Action LevelChanged;

    /// <summary>
    /// These fields mirror the current level. The public setters can change them, but the next
    /// ApplyLevel overwrites every one.
    /// </summary>
    private bool _audioDsp;
    private bool _audioAmbient;
    private bool _levelFog;
    private bool _cityFiller;
    private bool _loadCityDetails;
    private bool _unloadAssetsFirstOnLoading;
    private int _targetFrameRate;
    private int _carShowPercent;
    private int _extraCharactersPercent;
    private bool _disableRenderEffects;
    private bool _disableKillCamEffects;
    private bool _singleBlobShadowUpdate;
    private int _maxWallFx;
    private int _maxKillHits;

    private IEnumerable<string> RenderEffectsBlackListedDevices 
    {
        get
        {
            // Due to performance implications we are banning Render Effects using Mirrors for Adreno 220
            yield return "Adreno (TM) 220";
        }
    }
    
    /// <summary>
    /// Null until first read. The blacklist lookup is cached because the graphics device name does
    /// not change while the game runs.
    /// </summary>
    private bool? _isRenderEffectsBanned;

    private bool IsRenderEffectsBanned
    {
        get 
        {
            if (!_isRenderEffectsBanned.HasValue)
            {
                _isRenderEffectsBanned = RenderEffectsBlackListedDevices.Contains(SystemInfo.graphicsDeviceName);
            }

            return _isRenderEffectsBanned.Value;
        }
    }

    // Minimum level from the config, so never try to change any of these settings
    private Level MinimumLevel
    {
        get { return _levels != null ? _levels.FirstOrDefault() : null; }
    }

    // Minimum shader lod from the config, so never try to change any of these settings
    private Level.ShaderLod MiniumShaderLod
    {
        get { return MinimumLevel != null ? MinimumLevel.MinimumShaderLoad : null; }
    }

    // Default to 100 if we can't find one
    private int MiniMumLod
    {
        // Read only when capping the mirror shader on a blacklisted device.
        get { return MiniumShaderLod != null ? MiniumShaderLod.Lod : 100; }
    }

    private Level CurrentLevel
    {
        // Precondition: _levels must be non-null and hold index _level, or this indexer throws.
        get { return _levels[_level]; }
    }

    public bool AudioDsp
    {
        get { return _audioDsp; }
        set
        {
            _audioDsp = value;
        }
    }

    public bool AudioAmbient
    {
        get { return _audioAmbient; }
        set
        {
            _audioAmbient = value;
        }
    }

    public bool LevelFog
    {
        get { return _levelFog; }
        set
        {
            _levelFog = value;
        }
    }

    public bool CityFillers
    {
        get { return _cityFiller; }
        set
        {
            _cityFiller = value;
        }
    }

    public bool LoadCityDetails
    {
        get { return _loadCityDetails; }
        set
        {
            _loadCityDetails = value;
        }
    }

    public bool UnloadAssetsFirstOnLoading
    {
        get { return _unloadAssetsFirstOnLoading; }
        set
        {
            _unloadAssetsFirstOnLoading = value;
        }
    }

    public int TargetFrameRate
    {
        get { return _targetFrameRate; }
        set
        {
            // This is the only setter with a side effect: it pushes the value to the engine frame
            // limiter immediately.
            _targetFrameRate = value;
            Application.targetFrameRate = _targetFrameRate;
        }
    }

    public int CarShowPercent
    {
        get { return _carShowPercent; }
        set
        {
            _carShowPercent = value;
        }
    }

    public int ExtraCharactersPercent
    {
        get { return _extraCharactersPercent; }
        set
        {
            _extraCharactersPercent = value;
        }
    }

    public bool DisableRenderEffects
    {
        get { return _disableRenderEffects; }
        set
        {
            _disableRenderEffects = value;
        }
    }

    public bool DisableKillCamEffects
    {
        get { return _disableKillCamEffects; }
        set
        {
            _disableKillCamEffects = value;
        }
    }

    public bool SingleBlobShadownUpdate
    {
        get { return _singleBlobShadowUpdate; }
        set
        {
            _singleBlobShadowUpdate = value;
        }
    }

    public int MaxWallFx
    {
        get { return _maxWallFx; }
        set
        {
            _maxWallFx = value;

        }
    }

    public int MaxKillHits
    {
        get { return _maxKillHits; }
        set
        {
            _maxKillHits = value;

        }
    }

    private static Config GetConfig()
    {
        // Falls back to Config.Default, whose rule list is empty, so the regex lookups in
        // AutoSetLevel find nothing and platform detection runs.
        return RemoteConfig.Get("Quality", Config.Default);
    }

    public void Awake()
    {
        // Subscribed before setup so that any later config change reruns full detection. OnDestroy
        // removes the handler.
        RemoteConfig.Changed += RemoteConfigOnChanged;

        SetupLevel();
    }

    public void Update()
    {
        var currentLevel = QualitySettings.GetQualityLevel();
        if (_level != currentLevel)
        {
            _level = currentLevel;
            // The level is reapplied before subscribers are notified, so handlers of LevelChanged
            // already see the new property values.
            ApplyLevel();

            if (LevelChanged != null)
                LevelChanged();
        }
    }

    public void OnDestroy()
    {
        RemoteConfig.Changed -= RemoteConfigOnChanged;
    }

    private void SetupLevel()
    {
        AutoSetLevel();
        // Reads the index back instead of tracking it, since every AutoSetLevel branch ends in an
        // engine call and the engine's value is authoritative.
        _level = QualitySettings.GetQualityLevel();
        ApplyLevel();
    }

    // Read the current configuration
    private void ApplyLevel()
    {
        // The order matters because later steps overwrite earlier ones: tier values first, then
        // shader LODs, then the device blacklist, then per-model overrides.
        AudioDsp = CurrentLevel.AudioDsp;
        AudioAmbient = CurrentLevel.AudioAmbient;
        LevelFog = CurrentLevel.LevelFog;
        CityFillers = CurrentLevel.CityFillers;
        TargetFrameRate = CurrentLevel.TargetFrameRate;
        CarShowPercent = CurrentLevel.CarShowPercent;
        ExtraCharactersPercent = CurrentLevel.ExtraCharactersPercent;
        UnloadAssetsFirstOnLoading = CurrentLevel.UnloadAssetsFirsetOnLoading;
        LoadCityDetails = CurrentLevel.LoadCityDetails;
        DisableRenderEffects = CurrentLevel.DisableRenderEffects;
        DisableKillCamEffects = CurrentLevel.DisableKillCamEffects;
        SingleBlobShadownUpdate = CurrentLevel.SingleBlobShadowUpdate;
        MaxWallFx = CurrentLevel.MaxWallFx;
        MaxKillHits = CurrentLevel.MaxKillHits;
        
        // An entry with a Shader caps only that shader. An entry without one sets the global
        // maximum LOD, and a later global entry replaces an earlier one.
        if (CurrentLevel.ShaderLods != null && CurrentLevel.ShaderLods.Length > 0)
        {
            foreach (var lod in CurrentLevel.ShaderLods)
            {
                if (lod.Shader != null)
                {
                    lod.Shader.maximumLOD = lod.Lod;
                }
                else
                {
                    Shader.globalMaximumLOD = lod.Lod;
                }
            }
        }

        // On blacklisted GPUs both effect flags are forced true whatever the tier says, and the
        // mirror shader is held at the minimum tier's LOD.
        if (IsRenderEffectsBanned)
        {
            var shader = Shader.Find("FX/Mirror Reflection");
            // Shader.Find returns null when the shader is not in the build. In that case only the
            // two flags are forced.
            if (shader != null)
            {
                shader.maximumLOD = MiniMumLod;
            }

            DisableRenderEffects = true;
            DisableKillCamEffects = true;
        }

        PerDeviceOverride();
    }

    private void PerDeviceOverride()
    {
        var deviceModel = SystemInfo.deviceModel;

        if (deviceModel == null)
        {
            return;
        }

        if (DisableRenderEffectsMap == null)
        {
            DisableRenderEffectsMap = new Dictionary<string, int>
            {
                {"samsung GT-I9500", 0},
            };
        }

        int result;
        // Only the value 0 has an effect. A model that is absent from the map, or mapped to any
        // other number, keeps the level's value.
        if (DisableRenderEffectsMap.TryGetValue(deviceModel, out result) && result == 0)
        {
            DisableRenderEffects = true;
        }
    }

    private void AutoSetLevel()
    {
        // check if we already have a saved value
        if (PlayerPrefs.HasKey(KeyQualityOptionsPlayerPrefs))
        {
            // The saved index wins over remote rules and platform detection, including on
            // remote-config reruns.
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt(KeyQualityOptionsPlayerPrefs));
            return;
        }
        
        var config = GetConfig();
        
        var deviceModel = SystemInfo.deviceModel;
        var graphicsCard = SystemInfo.graphicsDeviceName;

        // Model rules are checked first. Entries with an empty Device are skipped so that they
        // cannot match everything. The first match in list order wins. Patterns are unanchored
        // regexes, so the pattern "AB" matches the model "xAB12".
        var deviceConfig = config.DeviceConfigs.Where(device => !string.IsNullOrEmpty(device.Device)).FirstOrDefault(d => Regex.IsMatch(deviceModel, d.Device));
        if (deviceConfig == null)
        {
            // Graphics-card rules are consulted only when no model rule matched, again taking the
            // first match in list order.
            deviceConfig = config.DeviceConfigs.Where(device => !string.IsNullOrEmpty(device.GraphicsCard)).FirstOrDefault(d => Regex.IsMatch(graphicsCard, d.GraphicsCard));
        }
        
        if (deviceConfig != null)
        {
            // LevelNumber is passed to the engine unchecked, and CurrentLevel then indexes _levels
            // with it.
            QualitySettings.SetQualityLevel(deviceConfig.LevelNumber);
            return;
        }
        
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                SetIphoneQuality();
                break;
            case RuntimePlatform.Android:
                SetAndroidQuality();
                break;
            default:
                // Platforms other than iOS and Android get index 4, with expensive changes
                // applied.
                QualitySettings.SetQualityLevel(4, true);
                break;
        }
    }

    /// <summary>
    /// Reads only SystemInfo. An unknown GPU name gets index 3, and its model is never checked. A
    /// known GPU gets its bucket's index, and then each matching model check below sets the level
    /// again, so the last match in source order wins. For example, a bucket-0 GPU gives 2, then an
    /// exact model entry set to 0 ends at 0. A null GPU name sets nothing and leaves the engine's
    /// current level.
    /// </summary>
    private static void SetAndroidQuality()
    {
        string graphicsCard = SystemInfo.graphicsDeviceName;

        if (graphicsCard != null)
        {
            if (Graphicsmap == null)
            {
                // The capacity of 11 equals the number of entries listed.
                Graphicsmap = new Dictionary<string, int>(11)
                {
                    { "PowerVR SGX 543", 0 },
                    { "PowerVR SGX 540", 0 },
                    { "ULP GeForce 2", 0 },
                    { "Mali-T880 MP12", 0 },
                    { "Mali-G71 MP20", 0 },
                    { "Adreno 540", 0 },
                    { "Adreno (TM) 540", 0 },
                    { "Mali-T760", 1 },
                    { "Mali-400 MP", 1 },
                    { "ULP GeForce", 1 },
                    { "NVIDIA Tegra", 1 }
                };
            }
            int lvl;
            if (!Graphicsmap.TryGetValue(graphicsCard, out lvl))
            {
                print("Set Quality 3!");
                QualitySettings.SetQualityLevel(3, true);// (higher) Adreno 420 
            }
            else
            {
                // The bucket number is not the quality index: bucket 0 maps to 2 and bucket 1 maps
                // to 1.
                if (lvl == 0)
                {
                    QualitySettings.SetQualityLevel(2, true);// Powervr Sgx543 and probably Powervr Sgx540 
                }
                if (lvl == 1)
                {
                    QualitySettings.SetQualityLevel(1, true);// Set Quality to lower
                }
                //HACK for HTC One to get higher 
                if (SystemInfo.deviceModel == "HTC HTC One")
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
                //HACK for testing Assus tablet to lower
                if (SystemInfo.deviceModel == "asus Nexus 7")
                {
                    QualitySettings.SetQualityLevel(1, true);
                }

                if (SystemInfo.deviceModel == "motorola DROID RAZR HD")
                {
                    QualitySettings.SetQualityLevel(1, true);
                }

                //HACK OLD androids to really low low 
                if (SystemInfo.deviceModel == "motorola DROID RAZR")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung SAMSUNG-SGH-I337")
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
                if (SystemInfo.deviceModel == "samsung SAMSUNG-SGH-I727")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung GT-P3113")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung GT-P5113")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung GT-P7500")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }

                if (SystemInfo.deviceModel == "samsung GT-P5210")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung SM-T210R")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung SM-T310")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "HTC HTC One_M8")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "motorola XT1069")
                {
                    QualitySettings.SetQualityLevel(0, true);
                }
                if (SystemInfo.deviceModel == "samsung SM-J700F")
                {
                    QualitySettings.SetQualityLevel(1, true);
                }

                //HACK on S7s better performace
                if (SystemInfo.deviceModel.Contains("SM-G930F"))
                {
                    QualitySettings.SetQualityLevel(2, true);
                }
                if (SystemInfo.deviceModel.Contains("SM-G900"))
                {
                    QualitySettings.SetQualityLevel(1, true);
                }

                if (SystemInfo.deviceModel.Contains("samsung GT-I95"))
                {
                    QualitySettings.SetQualityLevel(1, true);
                }

                if (SystemInfo.deviceModel.Contains("samsung GT-I93"))
                {
                    QualitySettings.SetQualityLevel(1, true);
                }
            }
        }
        // Logs the final engine level on every path through this method, including when no GPU
        // name was reported.
        print("Quality Level :" + QualitySettings.GetQualityLevel());
    }

    private static void SetIphoneQuality()
    {
    }

    /// <summary>
    /// Reruns the whole setup. A saved PlayerPrefs index still takes priority, so remote rules only
    /// affect devices without one.
    /// </summary>
    private void RemoteConfigOnChanged()
    {
        SetupLevel();
    }

    /// <summary>
    /// Holds the value read by GetConfig. Default is a single shared instance with an empty rule
    /// list.
    /// </summary>
    private class Config
    {
        public List<DeviceConfig> DeviceConfigs = new List<DeviceConfig>();

        public static readonly Config Default = new Config();
    }

    /// <summary>
    /// Device is a regex matched against the model, and GraphicsCard a regex matched against the
    /// GPU name. An empty string keeps the rule out of that pass. LevelNumber is the quality index
    /// to set.
    /// </summary>
    private class DeviceConfig
    {
        public string Device = string.Empty;
        public string GraphicsCard = string.Empty;
        public int LevelNumber;
    }

    /// <summary>
    /// Per-tier settings authored in the inspector and read-only at runtime. ApplyLevel copies them
    /// into Quality.
    /// </summary>
    [Serializable]
	public class Level
	{
        [SerializeField] private bool _audioDsp;
        [SerializeField] private bool _audioAmbient;
        [SerializeField] private bool _levelFog;
        [SerializeField] private bool _cityFillers;
        [SerializeField] private bool _loadCityDetails;
        [SerializeField] private bool _unloadAssetsFirstOnLoading;
        [SerializeField] private int _targetFrameRate;
        [SerializeField] private int _carShowPercent;
        [SerializeField] private int _extraCharactersPercent;
        [SerializeField] private ShaderLod[] _shaderLods;
        [SerializeField] private bool _disableRenderEffects;
        [SerializeField] private bool _disableKillCamEffects;
        [SerializeField] private bool _singleBlobShadowUpdate;
        [SerializeField] private int _maxWallFX;
        [SerializeField] private int _maxKillHits;
        
        public bool AudioDsp { get { return _audioDsp; } }
        public bool AudioAmbient { get { return _audioAmbient; } }
        public bool LevelFog { get { return _levelFog; } }
        public bool CityFillers { get { return _cityFillers; } }
        public bool LoadCityDetails { get { return _loadCityDetails; } }
        public bool UnloadAssetsFirsetOnLoading { get { return _unloadAssetsFirstOnLoading; } }
        public int TargetFrameRate { get { return _targetFrameRate; } }
        public int CarShowPercent { get { return _carShowPercent; } }
        public int ExtraCharactersPercent { get { return _extraCharactersPercent; } }
        public ShaderLod[] ShaderLods { get { return _shaderLods; } }
        /// <summary>
        /// Only the first Level's value is used, as the fallback LOD for the mirror shader on
        /// blacklisted devices.
        /// </summary>
        public ShaderLod MinimumShaderLoad { get {  return ShaderLods != null ? ShaderLods.FirstOrDefault() : null; } }
        public bool DisableRenderEffects { get { return _disableRenderEffects; } }
        public bool DisableKillCamEffects { get { return _disableKillCamEffects; } }
        public bool SingleBlobShadowUpdate { get { return _singleBlobShadowUpdate; } }
        public int MaxWallFx { get {return _maxWallFX; } }
        public int MaxKillHits { get { return _maxKillHits; } }

        /// <summary>
        /// Pairs a shader with a LOD cap. A null shader makes ApplyLevel apply the cap globally.
        /// </summary>
        [Serializable]
        public class ShaderLod
        {
            [SerializeField] private Shader _shader;
            [SerializeField] private int _lod;

            public Shader Shader { get { return _shader; } }
            public int Lod { get { return _lod; } }
        }
    }
}
