/*
 * Holds the player settings in a serializable state object and stores it through a file-backed
 * persistence helper. On Awake it picks the portrait default from the physical screen size. It
 * then loads the saved state or falls back to defaults, and applies auto-rotation. Volumes are
 * pushed to the audio mixer in Start. Setters change only the in-memory state, apart from side
 * effects on volume and rotation. Nothing is written to disk until Save is called.
 */
using UnityEngine;
using UnityEngine.Audio;

public class Config : MonoBehaviour
{
    /// <summary>
    /// This is static and not const because Awake may change it. ConfigState reads it in its field
    /// initializer, so it must be set before any ConfigState is created.
    /// </summary>
    private static bool defaultAllowPortrait = false;

    private const float defaultMusicVolume = 0.8f;
    private const float defaultSoundsVolume = 0.8f;
    private const bool defaultShouldLogIn = true;
    private const bool defaultCloudSave = true;
    private const bool defaultHasAutoSetResolution = false;
    private const int defaultWindowWidth = 0;
    private const int defaultWindowHeight = 0;
    private const string defaultLanguage = "Auto";

    public AudioMixer audioMixer;
    public Sounds sounds;
    public float minimumPortraitScreenSizeInches;

    private ConfigState state;
    private Persistence persistence;

    public float MusicVolume
    {
        get
        {
            return state.musicVolume;
        }
        set
        {
            state.musicVolume = value;
            UpdateMusicVolume();
        }
    }

    public float SoundsVolume
    {
        get
        {
            return state.soundsVolume;
        }
        set
        {
            state.soundsVolume = value;
            UpdateSoundsVolume();
        }
    }

    public bool ShouldLogIn
    {
        get
        {
            return state.shouldLogIn;
        }
        set
        {
            state.shouldLogIn = value;
        }
    }

    public bool CloudSave
    {
        get
        {
            return state.cloudSave;
        }
        set
        {
            state.cloudSave = value;
        }
    }

    public bool AllowPortrait
    {
        get
        {
            return state.allowPortrait;
        }
        set
        {
            state.allowPortrait = value;
            UpdateAutoRotate();
        }
    }

    public int WindowWidth
    {
        get
        {
            return state.windowWidth;
        }
        set
        {
            state.windowWidth = value;
        }
    }

    public int WindowHeight
    {
        get
        {
            return state.windowHeight;
        }
        set
        {
            state.windowHeight = value;
        }
    }

    public SystemLanguage Language
    {
        get
        {
            // The language is stored as a name string. Enum.IsDefined with a string checks the
            // name case-sensitively, so the default "Auto" or any unknown text maps to Unknown.
            if (System.Enum.IsDefined(typeof(SystemLanguage), state.language))
            {
                return (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), state.language);
            }
            return SystemLanguage.Unknown;
        }
    }

    public bool HasAutoSetResolution
    {
        get
        {
            return state.hasAutoSetResolution;
        }
        set
        {
            state.hasAutoSetResolution = value;
        }
    }

    private void Awake()
    {
        persistence = new Persistence(Application.persistentDataPath, "config");

        // The short side in pixels divided by DPI gives inches. For example, 1536 px at 264 dpi is
        // about 5.8 inches. If Screen.dpi reports 0, the division yields infinity, so portrait
        // becomes the default.
        if (Mathf.Min(Screen.width, Screen.height) / Screen.dpi >= minimumPortraitScreenSizeInches)
        {
            defaultAllowPortrait = true;
        }

        // A missing or unreadable save leaves state null. Reset then builds defaults, which use
        // the portrait default chosen just above.
        if (!Load())
        {
            Reset();
        }

        UpdateAutoRotate();
    }

    /// <summary>
    /// Mixer volumes are applied here, after Awake has ensured state is not null.
    /// </summary>
    private void Start()
    {
        UpdateMusicVolume();
        UpdateSoundsVolume();
    }

    /// <summary>
    /// This writes the current in-memory state. Values changed since the last Save are lost if it
    /// is not called.
    /// </summary>
    public void Save()
    {
        persistence.Save(state);
    }

    /// <summary>
    /// This replaces state with whatever was loaded. A null result reports failure, and state stays
    /// null until Reset.
    /// </summary>
    public bool Load()
    {
        state = persistence.Load();
        if (state == null) return false;
        return true;
    }

    public void Delete()
    {
        persistence.Delete();
    }

    /// <summary>
    /// Defaults are not applied to the mixer or to rotation here. Only the property setters and
    /// Awake/Start push values out.
    /// </summary>
    public void Reset()
    {
        state = new ConfigState();
    }

    private void UpdateAutoRotate()
    {
        Screen.autorotateToPortrait = AllowPortrait;
    }

    private void UpdateMusicVolume()
    {
        // The 0–1 volume is converted to decibels by Sounds and written to the mixer's exposed
        // "musicVolume" parameter.
        audioMixer.SetFloat("musicVolume", sounds.PercentageToDecibels(MusicVolume));
    }

    private void UpdateSoundsVolume()
    {
        audioMixer.SetFloat("soundsVolume", sounds.PercentageToDecibels(SoundsVolume));
    }

    [System.Serializable]
    private class ConfigState
    {
        public float musicVolume = defaultMusicVolume;
        public float soundsVolume = defaultSoundsVolume;
        public bool shouldLogIn = defaultShouldLogIn;
        public bool cloudSave = defaultCloudSave;
        public bool allowPortrait = defaultAllowPortrait;
        public int windowWidth = defaultWindowWidth;
        public int windowHeight = defaultWindowHeight;
        public string language = defaultLanguage;
        public bool hasAutoSetResolution = defaultHasAutoSetResolution;
    }

    [System.Serializable]
    private class Persistence : FilePersistence<ConfigState>
    {
        public Persistence(string directory, string filename) : base(directory, filename) {}
    }
}
