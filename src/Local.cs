using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;




/// <summary>
/// Manage the localization language
/// </summary>
public class Local
{
	// Dictionnary to store translations
	private static Dictionary<string, string> traductions = new Dictionary<string, string>();

	public Local() {

	}
	
	/// <summary>
	/// Loads a language file if it exists (Resources/strings_LanguageName.txt)
	/// Will overwrite duplicated entries
	/// Should be called when switching language only and not as an accessor
	/// </summary>	
	/// <param name="language">English expression of the language</param>
	private static void Load( string language ) {
		
		// A missing strings_<language> file leaves the current entries unchanged.
		TextAsset textAsset = Resources.Load("strings_"+language, typeof(TextAsset)) as TextAsset;
		if( textAsset == null ) {
			return;
		}		
		
		StringReader reader = new StringReader( textAsset.text );
		
		string line;
		while( (line = reader.ReadLine()) != null ) {
			
			if(line.Length < 1) continue;
			if( line[0] == '#' ) continue;

			// Support for multiline (add your text between quotes)
			if( line[0] == '"' ) {
				// Quote at line start: following lines are joined with newlines up to the first
				// one holding a quote, which stays in the text.
				line = line.Substring(1);
				string nextline;
				while( (nextline = reader.ReadLine()) != null ) {
					
					line += "\n";
					line += nextline;
					if( nextline.Contains( "\"" ) ) {
						break;
					}
				}
			}
			
			// This will split KEY = TEXT in a two cells array
			string[] tradLine = line.Split(new char[]{'='}, 2);
			if(tradLine == null || tradLine.Length < 2) continue;
			// An empty text keeps the value from the English file loaded earlier.
			if( string.IsNullOrEmpty ( tradLine[1] ) ) continue;

			
			// Add the traduction
			traductions[tradLine[0]] = tradLine[1].Replace("<br>","\n");
		}
	}
	
	/// <summary>
	/// Loads the default values (English), overwrites with the system language
	/// Then updates the Text objects in the scene whose text is a translation key.
	/// </summary>
	/// <param name="forcedLanguage">If undefined, the system language will be used</param>
	public static void Init( string forcedLanguage = null ) {
		
		Load("English");
		
		// Load the external Language file
		if( string.IsNullOrEmpty(forcedLanguage) ) {
			forcedLanguage = Application.systemLanguage.ToString();
		}
		
		if( forcedLanguage != "English" ) {
			Load(forcedLanguage);
		}
		
		// Matching texts are overwritten, so a later Init in another language no longer sees their
		// keys.
		Text[] textComponents = UnityEngine.Object.FindObjectsOfType(typeof(Text)) as Text[];
		foreach (Text textComponent in textComponents)
		{
			if (textComponent.text.Length < 2)
				continue;
			
			if (traductions.ContainsKey(textComponent.text))
			{
				textComponent.text = traductions[textComponent.text];
			}
		}
	}
	
	/// <summary>
	/// Accessor to the dictionnary
	/// Do not changed the language then use this function in this language support..
	/// Unless it won't be translated.
	/// </summary>
	/// <param name="key">Translation key eg "Monster" or "Press %s to attack"</param>
	/// <param name="value">Value that will replace %s in the returned string</param>
	/// <param name="value2">If set, value replaces the first %s and value2 the following ones.</param>
	/// <returns></returns>
	public static string Get( string key, string value = null, string value2 = null ) {

		if( traductions.ContainsKey( key ) ) {
			if( value == null ) {
				return traductions[key];
			}
			if( value2 == null ) {

				return traductions[key].Replace("%s", value);
			}
			// Search and replace %s a second time in the string
			string str = traductions[key];
			// Example: "%s beats %s" with "A", "B" gives "A beats B"; any further %s also gets
			// "B".
			int i = str.IndexOf("%s");
			// A text without %s has nothing to replace
			if( i < 0 ) {
				return str;
			}
			// Remove the %s in the string
			str = str.Remove(i, 2);
			// Insert our value
			str = str.Insert(i, value);
			return str.Replace("%s", value2);
		}
		// An unknown key is returned with %s replaced by value, or removed if value is null;
		// value2 is ignored.
		return key.Replace("%s", value);
	}
}
