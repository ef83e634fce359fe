/*
 * Loads one JSON translation table per language in LANGUAGES and looks up strings in the current
 * one. Init parses lang/<code>.json for each language and keeps an empty table when a file is
 * missing or fails to parse. It then picks the first of the preferred, device and game-default
 * languages that has a loaded table, and falls back to the game default. get returns the
 * translation with %%0, %%1 and so on replaced by its arguments, and getLocalizedText expands
 * {locale:key|arg|...} markers in longer text through get.
 */
using System.Text.RegularExpressions;
using System;

namespace Velleza
{
    public static class Locale
    {
        public const string TURKISH = "tr";
        public const string GERMAN = "de";
        public const string ENGLISH = "en";

        public static string[] LANGUAGES = { TURKISH, ENGLISH, GERMAN };
        public static string[] LANGUAGE_NAMES = { "Türkçe", "English", "Deutsch" };


        private static Dynamic _localized = new Dynamic();
        private static string _current;

        public static void Init(string preferredLanguage, string gameDefaultLanguage, string deviceLanguage)
        {
            var isLocalized = new Map<string, bool>();
            foreach (string lang in LANGUAGES)
            {
                var file = Asset.Load<string>("lang/" + lang + ".json");
                Dynamic translations = null;
                if (file != null)
                {
                    try
                    {
                        translations = Json.parse<Dynamic>(file);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (translations == null)
                {
                    translations = new Dynamic();
                    isLocalized[lang] = false;
                }
                else
                {
                    isLocalized[lang] = true;
                }

                _localized[lang] = translations;
            }

            if (preferredLanguage != null && isLocalized[preferredLanguage])
            {
                _current = preferredLanguage;
            }
            else if (deviceLanguage != null && isLocalized.ContainsKey(deviceLanguage) &&
                     isLocalized[deviceLanguage])
            {
                _current = deviceLanguage;
            }
            else if (gameDefaultLanguage != null && isLocalized[gameDefaultLanguage])
            {
                _current = gameDefaultLanguage;
            }

            // If no candidate had a table, the game default is used anyway, even though its table
            // may be empty.
            if (_current == null)
            {
                _current = gameDefaultLanguage;
            }
        }

        public static string Current
        {
            get => _current;
            set
            {
                // Codes other than the three supported ones are ignored, and the current language
                // stays as it was.
                if (value != null && (value == TURKISH || value == GERMAN || value == ENGLISH))
                {
                    _current = value;
                }
            }
        }

        public static string getLongName(string lang = null)
        {
            if (lang == null)
            {
                lang = _current;
            }

            for (int i = 0; i < LANGUAGE_NAMES.Length; i++)
            {
                if (lang == LANGUAGES[i])
                {
                    return LANGUAGE_NAMES[i];
                }
            }

            // Returns an empty string for a code that isn't in LANGUAGES.
            return "";
        }

        public static string get(string key, params object[] args)
        {
            if (key != null)
            {
                var localized = _localized.ToDynamic(_current);
                if (localized != null)
                {
                    string str = localized.ToString(key);
                    if (str == null)
                    {
                        // A missing translation falls back to the key itself.
                        str = key;
                    }

                    if (args != null && args.Length > 0)
                    {
                        for (int i = 0; i < args.Length; i++)
                        {
                            // Each %%i is replaced by argument i. For example, "Level %%0 of %%1"
                            // with (2, 5) becomes "Level 2 of 5".
                            str = str.Replace("%%"+i, args[i] == null ? "null" : args[i].ToString());
                        }
                    }

                    return str;
                }
            }

            // Returns null when key is null or there is no table for the current language.
            return null;
        }

        public static void set(string key, string value)
        {
            if (_localized != null)
            {
                // Writes the same value into every language's table, so the key resolves the same
                // way whatever language is current.
                foreach (string lang in LANGUAGES)
                {
                    Dynamic langMap = _localized.ToDynamic(lang);
                    if (langMap != null)
                    {
                        langMap[key] = value;
                    }
                }
            }
        }

        public static string getLocalizedText(string text)
        {
            string result = "";
            // For example, "Score: {locale:pts|10}" becomes "Score: " followed by get("pts",
            // "10"). Arguments given this way are always strings.
            Match m = Regex.Match(text, @"\{locale:([^\}]+)\}");
            int last = 0;
            while (m.Success)
            {
                if (m.Index > last)
                {
                    result += text.Substring(last, m.Index - last);
                }

                string key = m.Groups[1].Value;
                var parts = key.Split("|");
                key = parts[0];
                object[] args = new object[parts.Length-1];
                for (int i = 1; i < parts.Length; i++)
                {
                    args[i-1] = parts[i];
                }
                result += get(key, args);
                last = m.Index + m.Length;
                m = m.NextMatch();
            }

            if (last < text.Length)
            {
                result += text.Substring(last);
            }

            return result;
        }
    }
}
