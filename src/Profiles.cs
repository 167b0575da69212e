/*
 * Keeps the list of player profiles in one file under the persistent data path and tracks which
 * profile is open. Load must run before anything reads state, because state stays null until
 * Import sets it; if the stored file yields null, an empty list is used. Opening a profile finds
 * or creates it by id, clears its fresh flag and raises onChange, which Progress uses to point its
 * storage at that profile. MergeIn folds in another copy of the list, keeping the entry with the
 * later modified time for each id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Profiles : MonoBehaviour
{
    [Serializable]
    class Persistence : FilePersistence<ProfilesState>
    {
        public Persistence(string directory, string filename) : base(directory, filename)
        {
        }
    }

    [Serializable]
    public class ProfilesState
    {
        public List<Profile> profiles;

        public ProfilesState()
        {
            profiles = new List<Profile>();
        }

        /// <summary>
        /// Returns true if any reference profile was added or updated; a null reference changes
        /// nothing.
        /// </summary>
        public bool MergeIn(ProfilesState reference)
        {
            if (reference == null)
            {
                return false;
            }

            bool changed = false;
            foreach (Profile referenceProfile in reference.profiles)
            {
                if (MergeInProfile(referenceProfile))
                {
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Matches by id. The local entry wins on a tie or a newer time; otherwise its description,
        /// time and fresh flag are copied from the reference. An unknown id adds the reference
        /// object itself, so both states then hold the same instance.
        /// </summary>
        private bool MergeInProfile(Profile referenceProfile)
        {
            foreach (Profile profile in profiles)
            {
                if (profile.id == referenceProfile.id)
                {
                    if (profile.modified >= referenceProfile.modified)
                    {
                        return false;
                    }

                    profile.description = referenceProfile.description;
                    profile.modified = referenceProfile.modified;
                    profile.fresh = referenceProfile.fresh;
                    return true;
                }
            }

            profiles.Add(referenceProfile);
            return true;
        }
    }

    [Serializable]
    public class Profile : ISerializationCallbackReceiver
    {
        public string id;
        public string description;
        public DateTime modified;
        public bool fresh;

        /// <summary>
        /// Carries modified as the ToBinary long, set before serialization and decoded after,
        /// because Unity's serializer does not write DateTime fields.
        /// </summary>
        [SerializeField] private long modifiedEncoded;

        public Profile(string id, string description, DateTime modified)
        {
            this.id = id;
            this.description = description;
            this.modified = modified;
            // New profiles start fresh and are left out of Count and OpenDefault until opened or
            // played.
            this.fresh = true;
        }

        public void OnBeforeSerialize()
        {
            modifiedEncoded = modified.ToBinary();
        }

        public void OnAfterDeserialize()
        {
            modified = DateTime.FromBinary(modifiedEncoded);
        }
    }

    public UnityEvent onChange;

    private Profile current;
    private bool loaded;
    private Persistence persistence;
    private ProfilesState state;

    /// <summary>
    /// Counts only non-fresh profiles, so one created by FindOrCreate but never opened does not
    /// count.
    /// </summary>
    public int Count
    {
        get
        {
            int count = 0;
            foreach (Profile profile in state.profiles)
            {
                if (!profile.fresh)
                {
                    count += 1;
                }
            }

            return count;
        }
    }

    public bool Loaded
    {
        get { return loaded; }
    }

    public Profile Current
    {
        get { return current; }
    }

    public ProfilesState State
    {
        get { return state; }
    }

    private void Awake()
    {
        loaded = false;
        persistence = new Persistence(Application.persistentDataPath, "profiles");
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public void Save()
    {
        persistence.Save(state);
    }

    public void Delete()
    {
        persistence.Delete();
    }

    public void Load()
    {
        Import(persistence.Load());

        loaded = true;
    }

    /// <summary>
    /// Returns the profile with this id, or appends a new one with an empty description, the
    /// current UTC time and fresh set.
    /// </summary>
    private Profile FindOrCreate(string id)
    {
        foreach (Profile profile in state.profiles)
        {
            if (profile.id == id)
            {
                return profile;
            }
        }

        Profile newProfile = new Profile(id, string.Empty, DateTime.UtcNow);

        state.profiles.Add(newProfile);

        return newProfile;
    }

    public void Open(string id)
    {
        current = FindOrCreate(id);
        current.fresh = false;
        onChange.Invoke();
    }

    /// <summary>
    /// With no opened profiles it opens profile_1. Otherwise it calls Open for every non-fresh
    /// profile in list order, so the last one ends up current and onChange fires once per profile.
    /// </summary>
    public void OpenDefault()
    {
        if (Count == 0)
        {
            Open("profile_1");
        }
        else
        {
            foreach (Profile profile in state.profiles)
            {
                if (!profile.fresh)
                {
                    Open(profile.id);
                }
            }
        }
    }

    public Profile Preview(string id)
    {
        foreach (Profile profile in state.profiles)
        {
            if (profile.id == id)
            {
                return profile;
            }
        }

        return null;
    }

    /// <summary>
    /// The strict comparison keeps the first entry when times are equal. With an empty list it
    /// creates profile_1 so a profile is always returned; that profile stays fresh and is not
    /// opened.
    /// </summary>
    public Profile PreviewMostRecentlyModified()
    {
        Profile mostRecent = null;
        foreach (Profile profile in state.profiles)
        {
            if (mostRecent == null || mostRecent.modified < profile.modified)
            {
                mostRecent = profile;
            }
        }

        if (mostRecent == null)
        {
            mostRecent = FindOrCreate("profile_1");
        }

        return mostRecent;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers alter the saved state.
    /// </summary>
    public List<Profile> GetAll()
    {
        return state.profiles;
    }

    /// <summary>
    /// Adopts the loaded state as it is and replaces it with an empty one when it is null.
    /// </summary>
    private void Import(ProfilesState profilesState)
    {
        state = profilesState;
        if (state == null)
        {
            Reset();
            return;
        }
    }

    private void Reset()
    {
        state = new ProfilesState();
    }
}
