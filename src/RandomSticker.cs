/*
 * Tilts children named sticker or sticker2 by an angle taken from Perlin noise at this object's
 * position, so every sticker here gets the same repeatable tilt.
 */
using UnityEngine;

public class RandomSticker : MonoBehaviour
{
	

	// Use this for initialization
	Transform[] stickers;
	void Start () {

		stickers = GetComponentsInChildren<Transform>();
		
		foreach(Transform tr in stickers)
		{
				if (tr.name == "sticker" || tr.name =="sticker2")
				{
					Vector3 eulerDirection = transform.eulerAngles;
					// Noise between 0 and 1 maps to about -20 to 20 degrees; a second, low noise
					// sample flips the sticker by 180.
					eulerDirection.z = Mathf.PerlinNoise(transform.position.x, transform.position.z) * 40 - 20;
					if (Mathf.PerlinNoise(-transform.position.z * 3, transform.position.x * 3) < 0.2)
					{
						eulerDirection.z +=180;
					}
				tr.transform.eulerAngles = eulerDirection;
				
				}
		}	
		
	}
	
	// Update is called once per frame
	void Update () {
		
		
		
	}
}
