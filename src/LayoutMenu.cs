/*
 * Spreads the active options along an arc, also in edit mode, each at an angle stepped by
 * rotationStep and centred on rotationAtCenter; options pass their angle on as the offset for
 * their own submenus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LayoutMenu : MonoBehaviour {

	public RectTransform center;

	public LayoutMenuOption[] options;

	public Vector2 radius;

	public float rotationAtCenter;
	public float rotationStep;

	public bool autoLayout;

	void Start() { 
		AutoLayout();
	}

	public void AutoLayout() {

		if ( autoLayout ) {
			Layout( 0.0f );
		}

	}

	public void Layout( float rotationOffset = 0.0f ) {

		List<LayoutMenuOption> active = new List<LayoutMenuOption>();
		foreach ( LayoutMenuOption option in options ) {
			// activeSelf reads only the option's own flag, so hidden options leave no gap.
			if ( option.gameObject.activeSelf )
				active.Add( option );
		}

		// With 3 active options mid is 1, giving step offsets -1, 0, 1; with 4 it is 1.5, giving
		// -1.5 to 1.5.
		float mid = ( active.Count - 1 ) / 2.0f;

		for (int i = 0; i < active.Count; i++) {
			LayoutMenuOption option = active[i];

			option.Layout( center.anchoredPosition, 
						   radius,
						   rotationAtCenter + rotationOffset 
										    + rotationStep * ( i - mid ) );

		}

	}
}
