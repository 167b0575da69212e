/*
 * Keeps a table of localized strings parsed by Import from tab-separated text, and looks them up
 * by id with Get. Each entry holds one text per language, indexed by the SystemLanguage integer
 * value. Import must fill strings and supportedLanguages before Get or IsSupported have data to
 * work on.
 */
using System;
using System.Linq;
using UnityEngine;

public class Strings : ScriptableObject
{
	[TextArea(1, 10), SerializeField, HideInInspector]
	private string source;

	public SystemLanguage defaultLanguage;
	public SystemLanguage[] supportedLanguages;

    internal SystemLanguage language;

	[SerializeField]
	private LocalizedString[] strings;

	/// <summary>
	/// The first entry with a matching id wins. An unknown id is logged and returned as is. An
	/// empty text for language falls back to defaultLanguage, which may also be null.
	/// </summary>
	public string Get(string id)
	{
		foreach (var localizedString in strings) {
			if (localizedString.id == id) {
				var s = localizedString.Get(this.language);
				if (string.IsNullOrEmpty(s)) {
					Debug.LogWarning(string.Format("Could not find language \"{1}\" for string with id: {0}", id, this.language));
					s = localizedString.Get(defaultLanguage);
				}
				return s;
			}
		}
		Debug.LogWarning(string.Format("Could not find string with id: {0}", id));
		return id;
	}

	public void Import()
	{
		var lines = source.Split(new[] {'\n'});
		if (lines.Length <= 2)
		{
			Debug.LogError("No strings to import");
			return;
		}

		var languageHeader = lines[0];


		var languageColumns = languageHeader.Split(new[] { '\t' });

		if (languageColumns.Length <= 2)
		{
			Debug.LogError("No languages to import");
			return;
		}

		supportedLanguages = new SystemLanguage[languageColumns.Length - 2];
		for(var i=0; i<supportedLanguages.Length; i++) {
			supportedLanguages[i] = (SystemLanguage) Enum.Parse(typeof(SystemLanguage), languageColumns[i+2]);
		}


		strings = new LocalizedString[lines.Length - 2];
		for (var i = 0; i < strings.Length; i++)
		{
			var line = lines[i+2];
			var parts = line.Split(new[] { '\t' });
			if (parts.Length == 0)
			{
				continue;
			}
			var id = parts[0];
			var localized = new LocalizedString(id);
			// Rows with fewer columns than there are languages leave the missing texts null. A
			// slash in a cell becomes a line break.
			for (var j = 0; j < Mathf.Min(supportedLanguages.Length, parts.Length - 2); j++) {
				localized.strings[(int) supportedLanguages[j]] = parts[j+2].Replace('/', '\n');
			}

			strings[i] = localized;	
		}
	}

	public bool IsSupported(SystemLanguage language) {
		return supportedLanguages.Contains(language);
	}

	[Serializable]
	public struct LocalizedString {
		public string id;
		public string[] strings;

		public LocalizedString(string id) {
			this.id = id;
			this.strings = new string[42];
		}

		public string Get(SystemLanguage language) {
			var l = (int)language;
			// Returns null when the language value lies past the end of the array.
			if (l >= this.strings.Length) {
				return null;
			}
			return strings[l];
		}
	}
}
