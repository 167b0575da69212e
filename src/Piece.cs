/*
 * Base component for grid pieces, holding a grid position and direction alongside the transform.
 * SaveState/RestoreState snapshot the grid fields, and subclasses extend them.
 * SetTransformFromState writes grid state to the transform, and the Calculate methods read it back
 * through Vector2i.FromVector3.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Piece : MonoBehaviour
{
	[HideInInspector]
	public AudioSource audio;

	[HideInInspector]
	public bool locked;

	[HideInInspector]
	public Vector2i direction;

	[HideInInspector]
	public Vector2i position;

	public Sounds sounds;

	private Vector2i savedDirection;

	private Vector2i savedPosition;

	protected virtual void Awake()
	{
		audio = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Home, Obstacle and Passenger override this to return true.
	/// </summary>
	public virtual bool Blocking
	{
		get
		{
			return false;
		}
	}

	public virtual void SaveState()
	{
		savedDirection = direction;
		savedPosition = position;
	}

	public virtual void RestoreState()
	{
		direction = savedDirection;
		position = savedPosition;
	}

	public void SetTransformFromState()
	{
		transform.localPosition = position.ToVector3();
		transform.localRotation = Quaternion.LookRotation(direction.ToVector3(), Vector3.up);
		// Scale is reset too, undoing animations that shrink a piece.
		transform.localScale = Vector3.one;
	}

	public Vector2i CalculateDirection()
	{
		return Vector2i.FromVector3(transform.localRotation * Vector3.forward);
	}

	public Vector2i CalculatePosition()
	{
		return Vector2i.FromVector3(transform.localPosition);
	}
}
