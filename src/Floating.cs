/*
 * Makes an object and chosen children bob up and down endlessly with random amplitudes and
 * periods, restarting from their rest positions each time it is enabled.
 */
using UnityEngine;
using DG.Tweening;

public class Floating : MonoBehaviour
{
	public Transform[] floatingChildren;
	private Vector3 localPosition;
	private Vector3[] childLocalPositions;
	
	void Awake()
	{
		// Rest positions are captured once here so every later enable restarts from the same
		// place.
		localPosition = transform.localPosition;
		childLocalPositions = System.Array.ConvertAll(floatingChildren, t => t.localPosition);
	}
	
	void OnEnable()
	{
		// Float from where the object rests, not from where a disabled float left it
		transform.localPosition = localPosition;
		for (int i = 0; i < floatingChildren.Length; i++)
		{
			floatingChildren[i].localPosition = childLocalPositions[i];
		}
		
		foreach (Transform t in floatingChildren)
		{
			// Each child rises 0.1–0.5 units over 3–5 s, then yoyos back, so children drift out of
			// step.
			float delta = Random.Range(0.1f, 0.5f);
			float time = Random.Range(3f, 5f);
			t.DOMoveY(t.position.y + delta, time).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		}
		
		float floatDelta = Random.Range(0.1f, 0.5f);
		transform.DOMoveY(transform.position.y + floatDelta, 4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
	}
	
	void OnDisable()
	{
		foreach (Transform t in floatingChildren)
		{
			// Passing false stops the tweens where they are without jumping to their end, which is
			// why OnEnable restores positions first.
			t.DOKill(false);
		}
		
		transform.DOKill(false);
	}
}
