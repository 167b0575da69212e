/*
 * Spins the object about local Z from zero on each enable, using unscaled time so a zero timeScale
 * doesn't stop it.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
	public float degreesPerSecond;

	private float rotation;

	void OnEnable()
	{
		rotation = 0;
	}

	// Update is called once per frame
	void Update ()
	{
		rotation += Time.unscaledDeltaTime * degreesPerSecond;
		transform.localRotation = Quaternion.Euler(0, 0, rotation);
	}
}
