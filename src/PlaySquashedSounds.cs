/*
 * Lets a squashable object replace the squasher's default sounds. It subscribes to the scene's
 * Squasher events while enabled, and when the squashed transform is its own, it cancels the
 * defaults and calls the play methods below.
 */
using UnityEngine;

public class PlaySquashedSounds : MonoBehaviour
{
    public Sounds sounds;
    protected Squasher squasher;

    void OnEnable()
    {
        squasher = FindObjectOfType<Squasher>();
        squasher.onSquash.AddListener(OnSquash);
        squasher.onUnsquash.AddListener(OnUnsquash);
    }

    void OnDisable()
    {
        squasher.onSquash.RemoveListener(OnSquash);
        squasher.onUnsquash.RemoveListener(OnUnsquash);
        squasher = null;
    }

    void OnSquash(Transform squashed)
    {
        if (squashed == transform)
        {
            squasher.CancelDefaultSounds();
            PlaySquashedSound();
        }
    }

    void OnUnsquash(Transform unsquashed)
    {
        if (unsquashed == transform)
        {
            squasher.CancelDefaultSounds();
            PlayUnsquashedSound();
        }
    }

    /// <summary>
    /// Both hooks do nothing here; a subclass overrides them to play its own sounds.
    /// </summary>
    protected virtual void PlaySquashedSound()
    {
    }

    protected virtual void PlayUnsquashedSound()
    {
    }
}
