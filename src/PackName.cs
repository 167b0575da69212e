/*
 * Shows the name of the LevelDatabase pack at index in a UI Text, also in edit mode, renames the
 * object to match and widens the text's rect to fit.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(UnityEngine.UI.Text))]
public class PackName : MonoBehaviour
{
	public LevelDatabase levels;
	UnityEngine.UI.Text text;

	/// <summary>
	/// -1 shows "Invalid Pack" instead of a pack name.
	/// </summary>
	public int index = -1;

	void Awake()
	{
		text = GetComponent<UnityEngine.UI.Text>();
	}

	void Start()
	{
		UpdateText();
	}

	void UpdateText()
	{
		if (index != -1)
		{
			string name = levels.Packs[index].name;
			text.name = name;
			text.text = name;
		}
		else
		{
			string name = "Invalid Pack";
			text.name = name;
			text.text = name;
		}
		
		text.rectTransform.sizeDelta = new Vector2(text.preferredWidth + 70, text.rectTransform.sizeDelta.y);
	}
}
