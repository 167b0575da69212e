/*
 * Controls a door piece through its open flag, the OpenDoors child animation and a lights shader
 * value. Open and Close act only when the state changes, and each plays a sound. ResetToClosed and
 * RestoreState snap the door instantly without sound, and SaveState/RestoreState add the open flag
 * to Piece's snapshot.
 */
using System.Collections;
using UnityEngine;

public class Door : Piece
{
	private bool open;

	private OpenDoors doors;

	private Material lights;

	private DoorType type;

	private bool savedOpen;

	private IEnumerator flash;

	public int flashCount;

	public float flashLength;

	public float flashGap;

	public SkinnedMeshRenderer skinnedMeshRenderer;

	public DoorExitType exitType;

	public DoorType Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		doors = GetComponentInChildren<OpenDoors>();
		lights = skinnedMeshRenderer.material;
		open = false;
		doors.CloseDoor(0f);
	}

	public override void SaveState()
	{
		base.SaveState();
		savedOpen = open;
	}

	public override void RestoreState()
	{
		base.RestoreState();
		open = savedOpen;
		if (open)
		{
			doors.OpenDoor(0f);
		}
		else
		{
			doors.CloseDoor(0f);
		}
		StopFlashing();
	}

	public bool IsOpen()
	{
		return open;
	}

	public void Open(float duration = 1f)
	{
		if (!open)
		{
			doors.OpenDoor(duration);
			open = true;
			sounds.Play(sounds.door_open, audio);
		}
	}

	public void Close(float duration = 1f)
	{
		if (open)
		{
			doors.CloseDoor(duration);
			open = false;
			sounds.Play(sounds.door_close, audio);
		}
	}

	public void ResetToClosed()
	{
		doors.CloseDoor(0f);
		open = false;
	}

	public void ShowGreenLights()
	{
		lights.SetFloat("_Lights", 1f);
	}

	public void ShowAmberLights()
	{
		lights.SetFloat("_Lights", 2f);
	}

	public void ShowRedLights()
	{
		lights.SetFloat("_Lights", 3f);
	}

	private void StopFlashing()
	{
		if (flash != null)
		{
			StopCoroutine(flash);
			flash = null;
		}
	}

	public void Flash()
	{
		StopFlashing();
		// Only one flash sequence runs at a time, so a new call restarts the count.
		StartCoroutine(flash = FlashTransition());
	}

	private IEnumerator FlashTransition()
	{
		// Each cycle shows amber for flashLength, then red for flashGap, so the lights end on red.
		// With a flashCount of 0, nothing changes.
		for (int i = 0; i < flashCount; i++)
		{
			ShowAmberLights();
			yield return new WaitForSeconds(flashLength);
			ShowRedLights();
			yield return new WaitForSeconds(flashGap);
		}
		// Clearing the handle lets StopFlashing skip a coroutine that has already finished.
		flash = null;
	}
}
