/*
 * Holds the process-wide TextManager and current language; Init must run before SetLang, since
 * SetLang reads SupportedLangs and Text, and every start begins in English.
 */
using System;
using System.Linq;
using Utilities;


namespace Core
{
	/// <summary>
	/// Central app text class
	/// </summary>
	public static class AppText
	{
		public static TextManager	Text			{ get; private set; }
		public static string[]		SupportedLangs	{ get; private set; }
		public static string		CurrentLang		{ get; private set; }

		public static event Action<string> LangChanged;

		/// <summary>
		/// Initialize text manager
		/// </summary>
		/// <param name="resourceNameTemplate">embedded resource name template with wildcard for lang name</param>
		/// <param name="supportedLangs"></param>
		public static void Init(string resourceNameTemplate, string[] supportedLangs)
		{
			SupportedLangs	= supportedLangs;
			CurrentLang		= "en";
			Text = new TextManager(resourceNameTemplate, CurrentLang);
			Text.Load(CurrentLang);
		}

		/// <summary>
		/// Set new language
		/// </summary>
		/// <param name="lang"></param>
		public static void SetLang(string lang)
		{
			// Unsupported codes and the active language are ignored, so LangChanged fires only on
			// a real switch, after the new texts have loaded.
			if (SupportedLangs.Contains(lang) && lang != CurrentLang)
			{
				CurrentLang = lang;
				Text.Load(CurrentLang);
				LangChanged?.Invoke(lang);
			}
		}
	}
}
