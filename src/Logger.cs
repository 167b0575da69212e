/*
 * Queues play-progress events for each profile and uploads them one at a time to a remote stats
 * endpoint. Load reads the profile's saved LogState, or builds a fresh one and replays the
 * Progress record through CatchUp. The public event methods append LogMessages to that state's
 * queue. The SendMessages coroutine, started on enable, waits until a state exists and sends the
 * head message, removing it only after a request succeeds. The queue therefore survives failures,
 * and it is saved to disk when focus is lost or the app pauses. A (-1, -1) message registers a new
 * user, and the response text becomes the uid that later messages send.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Progress))]
public class Logger : MonoBehaviour
{
    private Profiles profiles;
    private Progress progress;
    /// <summary>
    /// Null until Load runs; the upload coroutine waits while it is null.
    /// </summary>
    private LogState state;
    private Persistence persistence;
    /// <summary>
    /// Optional UI text showing how many messages are queued; AttachCounter sets it and
    /// UpdateCounter drops it once a level is playing.
    /// </summary>
    private Text counter;

    [System.Serializable]
    private class Persistence : FilePersistence<LogState>
    {
        public Persistence(string directory, string filename) : base(directory, filename)
        {
        }
    }

    private void Awake()
    {
        profiles = GetComponent<Profiles>();
        progress = GetComponent<Progress>();
    }

    private void OnEnable()
    {
        profiles.onChange.AddListener(OnProfileChange);
        StartCoroutine(SendMessages());
    }

    private void OnDisable()
    {
        profiles.onChange.RemoveListener(OnProfileChange);
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            Save();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Save();
        }
    }

    private void OnProfileChange()
    {
        if (profiles.Current != null)
        {
            // Each profile gets its own log file in a folder named after its id. Only the save
            // location changes here; the state is not reloaded until Load is called.
            persistence = new Persistence(Path.Combine(Application.persistentDataPath, profiles.Current.id), "log");
        }
        else
        {
            persistence = null;
        }
    }

    /// <summary>
    /// Level-state codes sent to the server are 0 opened, 1 completed, 2 secondary completion and 3
    /// secret. Only 1 and 2 carry a solution, and 3 passes an empty string rather than null, so an
    /// empty a= parameter is still appended.
    /// </summary>
    public void LevelOpened(int levelID)
    {
        SendMessage(levelID, 0);
    }

    public void LevelCompleted(int levelID, string solution)
    {
        SendMessage(levelID, 1, solution);
    }

    public void LevelCompletedSecondary(int levelID, string solution)
    {
        SendMessage(levelID, 2, solution);
    }

    public void LevelCompletedSecret(int levelID)
    {
        SendMessage(levelID, 3, string.Empty);
    }

    /// <summary>
    /// The (-1, -1) pair is the marker that SendMessages treats as a new-user registration rather
    /// than a level event.
    /// </summary>
    public void Reset()
    {
        SendMessage(-1, -1);
    }

    private void SendMessage(int levelID, int levelState, string solution = null)
    {
        LogMessage message = new LogMessage(levelID, levelState, solution);
        state.queuedMessages.Add(message);
    }

    private void CatchUp()
    {
        // Registration is queued first, so the uid it returns is stored before any message from
        // the replay is sent.
        Reset();

        GameState progressState = progress.State;

        foreach (int levelID in progressState.completedLevels)
        {
            LevelOpened(levelID);
            // Replayed completions have no recorded solution, and null keeps the a= parameter off
            // the request.
            LevelCompleted(levelID, null);
        }

        foreach (int levelID in progressState.completedSecondaryLevels)
        {
            // Avoids a second opened event for levels already replayed as primary completions.
            if (!progressState.completedLevels.Contains(levelID))
            {
                LevelOpened(levelID);
            }

            LevelCompletedSecondary(levelID, null);
        }

        int last = progressState.lastPlayed;

        // The level in progress is reported as opened only if it was not already replayed as
        // completed.
        if (
            last != -1 &&
            progressState.playing &&
            !progressState.completedLevels.Contains(last) &&
            !progressState.completedSecondaryLevels.Contains(last)
        )
        {
            LevelOpened(last);
        }
    }

    private IEnumerator SendMessages()
    {
        while (true)
        {
            while (state == null)
            {
                yield return null;
            }

            // The counter refreshes once per pass of the loop, that is after each send attempt and
            // before waiting on an empty queue.
            if (counter != null)
            {
                UpdateCounter();
            }

            while (state.queuedMessages.Count == 0)
            {
                yield return null;
            }

            LogMessage message = state.queuedMessages[0];

            bool newUser = (message.level == -1 && message.state == -1);

            {
                string url = "https://stats.example/game-db/submit.php";

                // Registration sends only the game version and a platform tag, chosen by whether
                // an active object named Demo exists in the scene.
                if (newUser)
                {
                    string platform = string.Empty;

                    GameObject demo = GameObject.Find("Demo");

                    if (demo && demo.activeSelf)
                    {
                        platform = "pax";
                    }
                    else
                    {
                        platform = "W";
                    }

                    url += string.Format("?v={0}&s=new&p={1}", message.gameVersion, platform);
                }
                else
                {
                    // Level events identify the user by the stored uid. The uid and solution are
                    // URL-escaped, while level and state are plain integers.
                    url += string.Format("?u={0}&l={1}&s={2}&v={3}", WWW.EscapeURL(state.uid), message.level, message.state, message.gameVersion);

                    if (message.solution != null)
                    {
                        url += "&a=" + WWW.EscapeURL(message.solution);
                    }
                }

                WWW www = new WWW(url);

                yield return www;

                // On success the head message is dequeued. On any error it stays at the front and
                // is retried after five seconds, so messages go out strictly in order.
                if (string.IsNullOrEmpty(www.error))
                {
                    if (newUser)
                    {
                        // The registration response body becomes the uid for all later level
                        // messages.
                        state.uid = www.text;
                    }

                    state.queuedMessages.RemoveAt(0);
                }
                else
                {
                    yield return new WaitForSeconds(5);
                }
            }
        }
    }

    public void Save()
    {
        // Saves nothing when no profile is selected or no state has been loaded.
        if (persistence != null && state != null)
        {
            persistence.Save(state);
        }
    }

    public void Load()
    {
        state = persistence.Load();

        // A null result means no saved log exists for this profile, so a fresh state is rebuilt
        // from Progress.
        if (state == null)
        {
            state = new LogState();
            CatchUp();
        }
    }

    public void AttachCounter(Text counter)
    {
        // Ignored until a state is loaded. Otherwise it shows the queue length at once, or blank
        // text when the queue is empty.
        if (state == null)
        {
            return;
        }

        this.counter = counter;

        if (state.queuedMessages.Count == 0)
        {
            counter.text = string.Empty;
        }
        else
        {
            counter.text = state.queuedMessages.Count.ToString();
        }
    }

    private void UpdateCounter()
    {
        // Once a level is playing, the counter is blanked and detached, and it stays hidden until
        // AttachCounter is called again.
        if (progress.IsPlaying())
        {
            counter.text = string.Empty;
            counter = null;
        }
        else if (state.queuedMessages.Count == 0)
        {
            counter.text = string.Empty;
        }
        else
        {
            counter.text = state.queuedMessages.Count.ToString();
        }
    }
}

/// <summary>
/// Serialized state for each profile: the uid, unset until a registration response is stored, and
/// the first-in-first-out list of unsent messages.
/// </summary>
[System.Serializable]
class LogState
{
    public string uid;
    public List<LogMessage> queuedMessages;

    public LogState()
    {
        queuedMessages = new List<LogMessage>();
    }
}

[System.Serializable]
class LogMessage
{
    public int level;
    public int state;
    public int gameVersion;
    public string solution;

    public LogMessage(int level, int state, string solution = null)
    {
        this.level = level;
        this.state = state;
        this.solution = solution;
        // Every message is stamped with the fixed value 6, sent as the v parameter.
        gameVersion = 6;
    }
}
