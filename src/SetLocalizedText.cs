/*
 * Sets the Text to the Strings entry for id once at Start; it is not refreshed after that.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SetLocalizedText : MonoBehaviour {
	public Strings strings;
	public string id;

	private void Start() {
		Text text = GetComponent<Text>();
		text.text = strings.Get(id);
	}
}
