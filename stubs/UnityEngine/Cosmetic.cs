// Stand-in for Unity's cosmetic components and assets: renderers, materials, textures, animators, audio,
// particles and canvases. Nothing is drawn or heard: each keeps what it is given, so that it can be read back.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
    public class Texture : Object {}

    public class Texture2D : Texture {}

    public class Sprite : Object {}

    public static class Shader {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID (string name) {
            if(!ids.TryGetValue(name, out int id)) {
                ids[name] = id = ids.Count + 1;
            }
            return id;
        }
    }

    public class Material : Object {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;

        public Material () {}

        public Material (Material source) {
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<int, Texture>(source.textures);
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        public void SetFloat (int nameID, float value) { floats[nameID] = value; }

        public void SetFloat (string name, float value) { SetFloat(Shader.PropertyToID(name), value); }

        public float GetFloat (string name) { return floats.TryGetValue(Shader.PropertyToID(name), out float value) ? value : 0f; }

        public void SetTexture (string name, Texture value) { textures[Shader.PropertyToID(name)] = value; }
    }

    public class Renderer : Component {
        [SerializeField] Material[] shared = new Material[0];
        [SerializeField] bool isEnabled = true;
        bool instanced;

        // The mesh's bounds in local space; bounds gives them in world space.
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        public Material sharedMaterial {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { shared = new[] { value }; instanced = false; }
        }

        public Material[] materials {
            get {
                if(!instanced) {
                    shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m));
                    instanced = true;
                }
                // This is the renderer's own array, so writing one of its elements changes the
                // renderer at once. Unity returns a copy, which only takes effect when it is
                // assigned back to materials.
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        public Material material {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }

        public Bounds bounds {
            get {
                Bounds world = new Bounds(transform.TransformPoint(localBounds.min), Vector3.zero);
                for(int i = 1; i < 8; i++) {
                    Vector3 corner = new Vector3((i & 1) == 0 ? localBounds.min.x : localBounds.max.x, (i & 2) == 0 ? localBounds.min.y : localBounds.max.y, (i & 4) == 0 ? localBounds.min.z : localBounds.max.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer {}

    public class SkinnedMeshRenderer : Renderer {
        /// <summary>
        /// Drops the weight, while Unity applies it to the mesh's blend shape.
        /// </summary>
        public void SetBlendShapeWeight (int index, float value) { }
    }

    public class RuntimeAnimatorController : Object {}

    public struct AnimatorStateInfo {
        public int fullPathHash;
    }

    public class Animator : Behaviour {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        int state;

        public RuntimeAnimatorController runtimeAnimatorController;

        public static int StringToHash (string name) {
            unchecked {
                int hash = (int) 2166136261;
                foreach(char c in name) {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public bool GetBool (string name) { return parameters.TryGetValue(StringToHash(name), out object v) && v is bool b && b; }

        public void SetBool (string name, bool value) { SetBool(StringToHash(name), value); }

        public void SetBool (int id, bool value) { parameters[id] = value; }

        public void SetFloat (string name, float value) { parameters[StringToHash(name)] = value; }

        public void SetInteger (string name, int value) { parameters[StringToHash(name)] = value; }

        public void SetTrigger (string name) { SetTrigger(StringToHash(name)); }

        public void SetTrigger (int id) { parameters[id] = true; }

        public void ResetTrigger (int id) { parameters.Remove(id); }

        /// <summary>
        /// Only records the hash; layer and normalizedTime are ignored and no state machine runs,
        /// so the state stays until the next Play.
        /// </summary>
        public void Play (int stateNameHash, int layer, float normalizedTime) { state = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) { return new AnimatorStateInfo { fullPathHash = state }; }

        /// <summary>
        /// Looks a value up by name, while Unity's GetParameter takes an index and returns the
        /// parameter's description, not its value.
        /// </summary>
        public object GetParameter (string name) { return parameters.TryGetValue(StringToHash(name), out object v) ? v : null; }
    }

    public class AudioClip : Object {
        public float length { get; private set; }

        public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float) lengthSamples / frequency };
        }
    }

    public class AudioListener : Behaviour {}

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float time;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying { get; private set; }

        public AudioClip lastOneShot { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop because no clip ever ends here. In Unity it turns false
        /// when a clip that does not loop finishes.
        /// </summary>
        public void Play () { isPlaying = clip != null; time = 0f; }

        /// <summary>
        /// Starts at once, ignoring the delay that Unity waits out.
        /// </summary>
        public void PlayDelayed (float delay) { Play(); }

        public void PlayOneShot (AudioClip clip, float volumeScale) { lastOneShot = clip; }

        public void Stop () { isPlaying = false; }
    }

    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }

        public int particleCount { get; private set; }

        public void Play () { isPlaying = true; }

        public void Stop () { isPlaying = false; }

        public void Clear () { particleCount = 0; }

        public void Emit (int count) { particleCount += count; }
    }

    public class Canvas : Behaviour {
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Component {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer (params string[] exposedParameters) {
            foreach(string parameter in exposedParameters) {
                exposed[parameter] = 0f;
            }
        }

        public bool SetFloat (string name, float value) {
            if(!exposed.ContainsKey(name)) {
                return false;
            }
            exposed[name] = value;
            return true;
        }

        public bool GetFloat (string name, out float value) { return exposed.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object {
        public AudioMixer audioMixer;
    }
}
