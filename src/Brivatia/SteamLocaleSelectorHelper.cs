using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace brivatia
{
	/// <summary>
	/// Picks the locale that matches the language the player chose for the game in Steam.
	/// </summary>
	public static class SteamLocaleSelectorHelper
	{
		/// <summary>
		/// Steam's API language names with the locale codes that stand for them, preferred first.
		/// </summary>
		static readonly Dictionary<string, string[]> localeCodesBySteamLanguage = new Dictionary<string, string[]>
		{
			{ "arabic", new[] { "ar" } },
			{ "brazilian", new[] { "pt-BR", "pt" } },
			{ "bulgarian", new[] { "bg" } },
			{ "czech", new[] { "cs" } },
			{ "danish", new[] { "da" } },
			{ "dutch", new[] { "nl" } },
			{ "english", new[] { "en" } },
			{ "finnish", new[] { "fi" } },
			{ "french", new[] { "fr" } },
			{ "german", new[] { "de" } },
			{ "greek", new[] { "el" } },
			{ "hungarian", new[] { "hu" } },
			{ "indonesian", new[] { "id" } },
			{ "italian", new[] { "it" } },
			{ "japanese", new[] { "ja" } },
			{ "koreana", new[] { "ko" } },
			{ "latam", new[] { "es-419", "es-MX", "es" } },
			{ "norwegian", new[] { "no", "nb" } },
			{ "polish", new[] { "pl" } },
			{ "portuguese", new[] { "pt-PT", "pt" } },
			{ "romanian", new[] { "ro" } },
			{ "russian", new[] { "ru" } },
			{ "schinese", new[] { "zh-Hans", "zh-CN", "zh" } },
			{ "spanish", new[] { "es-ES", "es" } },
			{ "swedish", new[] { "sv" } },
			{ "tchinese", new[] { "zh-Hant", "zh-TW", "zh" } },
			{ "thai", new[] { "th" } },
			{ "turkish", new[] { "tr" } },
			{ "ukrainian", new[] { "uk" } },
			{ "vietnamese", new[] { "vi" } },
		};

		/// <summary>
		/// The available locale for the game language set in Steam: one whose code is a code of that
		/// language, else one of the same base language (so "english" finds "en-GB"). Null when Steam
		/// reports a language the game does not have.
		/// </summary>
		public static Locale GetSteamLocale(ILocalesProvider availableLocales)
		{
			if (availableLocales == null || availableLocales.Locales == null)
			{
				return null;
			}

			string steamLanguage = SteamApps.GetCurrentGameLanguage();
			string[] codes;
			if (string.IsNullOrEmpty(steamLanguage) || !localeCodesBySteamLanguage.TryGetValue(steamLanguage.ToLowerInvariant(), out codes))
			{
				return null;
			}

			List<Locale> locales = availableLocales.Locales;
			for (int c = 0; c < codes.Length; c++)
			{
				for (int i = 0; i < locales.Count; i++)
				{
					if (locales[i] && string.Equals(locales[i].Identifier.Code, codes[c], StringComparison.OrdinalIgnoreCase))
					{
						return locales[i];
					}
				}
			}

			string language = BaseLanguage(codes[0]);
			for (int i = 0; i < locales.Count; i++)
			{
				if (locales[i] && string.Equals(BaseLanguage(locales[i].Identifier.Code), language, StringComparison.OrdinalIgnoreCase))
				{
					return locales[i];
				}
			}

			return null;
		}

		static string BaseLanguage(string code)
		{
			if (code == null)
			{
				return "";
			}

			int dash = code.IndexOf('-');
			return dash < 0 ? code : code.Substring(0, dash);
		}
	}
}
