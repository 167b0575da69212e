/*
 * Places this option on an ellipse around a centre point at an angle in degrees, and passes that
 * angle as the offset for any submenu.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( RectTransform ) )]
public class LayoutMenuOption : MonoBehaviour {

	public LayoutMenu submenu;

	public void Layout( Vector2 center, Vector2 radius, float rotation ) {

		RectTransform rect = GetComponent<RectTransform>();

		rect.anchoredPosition = center 
								+ new Vector2( Mathf.Cos( rotation * Mathf.Deg2Rad ) * radius.x,
								 			  -Mathf.Sin( rotation * Mathf.Deg2Rad ) * radius.y );
		if ( submenu ) {
			submenu.Layout( rotation );
		}
	}

}
