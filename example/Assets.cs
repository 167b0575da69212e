// Loads the game's data assets from assets/ as the engine loads its ScriptableObjects: each is a JSON file of
// the asset's serialized fields; references to clips, materials, textures and sprites become blank
// placeholders named as the JSON names them, one per name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example {
    /// <summary>
    /// Creates the game's data assets from JSON files under one folder and hands out placeholder
    /// objects for the assets they reference. The constructor loads four assets through Load, then
    /// overwrites only the strings asset's source field with the raw text of strings.tsv before
    /// Import runs. Load hands Resolve to the JSON reader, and Resolve and Material share one cache
    /// keyed by type name and asset name, so a name of one type yields the same object every time.
    /// </summary>
    class Assets {
        readonly string folder;
        readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        public LevelDatabase levels;
        public Sounds sounds;
        public Achievements achievements;
        public Strings strings;

        public Assets (string folder) {
            this.folder = folder;
            levels = Load<LevelDatabase>("LevelDatabase.json");
            sounds = Load<Sounds>("Sounds.json");
            achievements = Load<Achievements>("Achievements.json");
            strings = Load<Strings>("Strings.json");
            JsonUtility.FromJsonOverwrite(new JsonObject { ["source"] = File.ReadAllText(Path("strings.tsv")) }.ToJsonString(), strings);
            strings.Import();
        }

        public string Path (string name) { return System.IO.Path.Combine(folder, name); }

        T Load<T> (string file) where T : ScriptableObject {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path(file)), asset, Resolve);
            return asset;
        }

        Object Resolve (Type type, JsonNode node) {
            string name = node is JsonValue ? node.GetValue<string>() : (string) node["name"];
            // A null or empty name, or an object without a name, resolves to no object and is not
            // cached.
            if(string.IsNullOrEmpty(name)) {
                return null;
            }
            if(!placeholders.TryGetValue(type.Name + ":" + name, out Object found)) {
                if(type == typeof(AudioClip)) {
                    // An optional length in seconds sets the clip's sample count at 1000 Hz: a
                    // length of 2.5 gives 2500 samples, a 2.5-second clip; without it the clip
                    // lasts one second.
                    float length = node is JsonObject o && o["length"] != null ? (float) o["length"] : 1f;
                    found = AudioClip.Create(name, (int) (length * 1000), 1, 1000, false);
                }
                else {
                    found = (Object) Activator.CreateInstance(type);
                    found.name = name;
                }
                placeholders[type.Name + ":" + name] = found;
            }
            return found;
        }

        public Material Material (string name) { return (Material) Resolve(typeof(Material), JsonValue.Create(name)); }
    }
}
