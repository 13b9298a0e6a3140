// Stand-in for I2 Localization: term tables held by LanguageSource components in the scene, global
// parameters and their {[NAME]} placeholders. Written from this project's calls. Not I2.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
	public class LanguageSourceData
	{
		/// <summary>
		/// Term to its text in the current language.
		/// </summary>
		public Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	}

	/// <summary>
	/// A language source loaded with the scene.
	/// </summary>
	public class LanguageSource : MonoBehaviour
	{
		public LanguageSourceData mSource = new LanguageSourceData();

		private void Awake()
		{
			LocalizationManager.UpdateSources();
		}
	}

	public class GlobalParameters
	{
		internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

		public void SetVariable(string name, string value)
		{
			Values[name] = value;
		}
	}

	public static class LocalizationManager
	{
		public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

		public static GlobalParameters GlobalParams = new GlobalParameters();

		/// <summary>
		/// Takes the sources of the scene's active LanguageSource components, in place of any
		/// registered before.
		/// </summary>
		public static void UpdateSources()
		{
			Sources = Object.FindObjectsOfType<LanguageSource>().Select(source => source.mSource).ToList();
		}

		/// <summary>
		/// The first source holding the term gives its text; null when none does. Sources are
		/// loaded on first use.
		/// </summary>
		public static string GetTermTranslation(string term)
		{
			if (Sources.Count == 0)
			{
				UpdateSources();
			}
			foreach (LanguageSourceData source in Sources)
			{
				if (term != null && source.mDictionary.TryGetValue(term, out string text))
				{
					return text;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces each {[NAME]} whose global parameter is set with its value; others stay.
		/// </summary>
		public static void ApplyLocalizationParams(ref string translation)
		{
			if (translation == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> parameter in GlobalParams.Values)
			{
				translation = translation.Replace("{[" + parameter.Key + "]}", parameter.Value);
			}
		}
	}
}
