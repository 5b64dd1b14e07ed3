/*
 * Picks the on-screen text for the toggle in the game's current language. Langues, Cultures and
 * every array in Textes are parallel: one language's entries share the same index, and index 0 is
 * English, the fallback. LangueDuJeu gives the selected language. Before the game's Localization
 * instance exists it reads the saved preference, and once that instance is found it asks the
 * instance. Texte resolves a key and a language to a string, and Format adds arguments formatted
 * with that language's culture from Culture. A new language needs an entry at the same position in
 * every array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace WispToggle
{
    // The languages of the game, in the order of the translations below.
    // A missing translation falls back on English.
    internal static class Traductions
    {
        /// <summary>
        /// English must stay at index 0, since Texte returns valeurs[0] as its fallback.
        /// </summary>
        internal static readonly string[] Langues =
        {
            "English", "Swedish", "French", "Italian", "German", "Spanish", "Russian", "Romanian", "Bulgarian", "Macedonian",
            "Finnish", "Danish", "Norwegian", "Icelandic", "Turkish", "Lithuanian", "Czech", "Hungarian", "Slovak", "Polish",
            "Dutch", "Portuguese_European", "Portuguese_Brazilian", "Chinese", "Chinese_Trad", "Japanese", "Korean", "Hindi", "Thai",
            "Abenaki", "Croatian", "Georgian", "Greek", "Serbian", "Ukrainian", "Latvian",
        };

        // The .NET culture of each language; en-US where none fits.
        private static readonly string[] Cultures =
        {
            "en-US", "sv-SE", "fr-FR", "it-IT", "de-DE", "es-ES", "ru-RU", "ro-RO", "bg-BG", "mk-MK",
            "fi-FI", "da-DK", "nb-NO", "is-IS", "tr-TR", "lt-LT", "cs-CZ", "hu-HU", "sk-SK", "pl-PL",
            "nl-NL", "pt-PT", "pt-BR", "zh-CN", "zh-TW", "ja-JP", "ko-KR", "hi-IN", "th-TH",
            "en-US", "hr-HR", "ka-GE", "el-GR", "sr-Latn-RS", "uk-UA", "lv-LV",
        };

        /// <summary>
        /// A null entry, such as the one at the Abenaki position, makes Texte return the English
        /// text.
        /// </summary>
        internal static readonly Dictionary<string, string[]> Textes = new Dictionary<string, string[]>
        {
            ["eteint"] = new[]
            {
                "Wisplight: glow off", "Lysande irrbloss: skenet släckt", "Feu follet : lumière éteinte",
                "Fuoco fatuo: luce spenta", "Irrlicht: Leuchten aus", "Luz de Wisp: brillo apagado",
                "Свет светлячка: свечение выключено", "Lumină de Wisp: strălucire oprită", "Светлик: светлината е изключена",
                "Светулка: светлото е исклучено", "Virvatuli: hehku pois", "Lygtemandslys: skæret slukket", "Lyktemann: lyset slukket",
                "Ljómalukt: slökkt á ljómanum", "Peri Işığı: parıltı kapalı", "Sielos šviesa: švytėjimas išjungtas",
                "Bludné světélko: záře vypnuta", "Tündérfény: ragyogás kikapcsolva", "Bludička: žiara vypnutá",
                "Światełko ognika: blask wyłączony", "Dwaallicht: gloed uit", "Luz de fogo-fátuo: brilho desligado",
                "Luz de Wisp: brilho desligado", "冥火之光：光芒已关闭", "幽光：光芒已關閉", "ウィスプライト：光を消しました",
                "위습등: 빛 꺼짐", "विस्पलाइट: रोशनी बंद", "ภูติแสงนำทาง: ปิดแสง",
                null, "Svjetlo lutalice: sjaj isključen", "მოხეტიალე შუქი: ნათება გამორთულია", "Φως αερικού: λάμψη σβηστή",
                "Svetlo lutalice: sjaj isključen", "Світлячок: сяйво вимкнено", "Maldugunsgaisma: spīdums izslēgts",
            },
            ["allume"] = new[]
            {
                "Wisplight: glow on", "Lysande irrbloss: skenet tänt", "Feu follet : lumière allumée",
                "Fuoco fatuo: luce accesa", "Irrlicht: Leuchten an", "Luz de Wisp: brillo encendido",
                "Свет светлячка: свечение включено", "Lumină de Wisp: strălucire pornită", "Светлик: светлината е включена",
                "Светулка: светлото е вклучено", "Virvatuli: hehku päällä", "Lygtemandslys: skæret tændt", "Lyktemann: lyset tent",
                "Ljómalukt: kveikt á ljómanum", "Peri Işığı: parıltı açık", "Sielos šviesa: švytėjimas įjungtas",
                "Bludné světélko: záře zapnuta", "Tündérfény: ragyogás bekapcsolva", "Bludička: žiara zapnutá",
                "Światełko ognika: blask włączony", "Dwaallicht: gloed aan", "Luz de fogo-fátuo: brilho ligado",
                "Luz de Wisp: brilho ligado", "冥火之光：光芒已开启", "幽光：光芒已開啟", "ウィスプライト：光をつけました",
                "위습등: 빛 켜짐", "विस्पलाइट: रोशनी चालू", "ภูติแสงนำทาง: เปิดแสง",
                null, "Svjetlo lutalice: sjaj uključen", "მოხეტიალე შუქი: ნათება ჩართულია", "Φως αερικού: λάμψη αναμμένη",
                "Svetlo lutalice: sjaj uključen", "Світлячок: сяйво увімкнено", "Maldugunsgaisma: spīdums ieslēgts",
            },
        };

        /// <summary>
        /// Once true it is never reset, so later reads go straight to Localization.instance.
        /// </summary>
        private static bool jeuPret;
        /// <summary>
        /// Reads the static field directly, so the readiness check does not go through the instance
        /// property.
        /// </summary>
        private static readonly FieldInfo TraductionDuJeu =
            typeof(Localization).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        // Until the game's localization exists, the language is read from the player preferences.
        internal static string LangueDuJeu
        {
            get
            {
                try
                {
                    if (!jeuPret)
                    {
                        // If the field was not found, the check is skipped and the game is treated
                        // as ready.
                        if (TraductionDuJeu != null && TraductionDuJeu.GetValue(null) == null)
                        {
                            // jeuPret stays false here, so the check runs again on the next read.
                            return PlayerPrefs.GetString("language", "English");
                        }
                        jeuPret = true;
                    }
                    return Localization.instance.GetSelectedLanguage();
                }
                catch (Exception)
                {
                    // Any failure while reading the language gives English.
                    return "English";
                }
            }
        }

        internal static string Texte(string cle, string langue = null)
        {
            if (!Textes.TryGetValue(cle, out string[] valeurs))
            {
                // An unknown key is returned as the text itself.
                return cle;
            }
            // Array.IndexOf gives -1 for a language not in Langues.
            int index = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            // index <= 0 covers both an unknown language (-1) and English (0); example: "Abenaki"
            // gives index 29, whose entry is null, so valeurs[0] is returned.
            if (index <= 0 || index >= valeurs.Length || string.IsNullOrEmpty(valeurs[index]))
            {
                return valeurs[0];
            }
            return valeurs[index];
        }

        internal static string Format(string cle, string langue, object[] valeurs)
        {
            string texte = Texte(cle, langue);
            // Without arguments the text is returned unformatted, so braces in it are not parsed
            // as placeholders.
            return valeurs == null || valeurs.Length == 0 ? texte : string.Format(Culture(langue), texte, valeurs);
        }

        internal static CultureInfo Culture(string langue = null)
        {
            int index = Array.IndexOf(Langues, langue ?? LangueDuJeu);
            try
            {
                // The index from Langues is used in Cultures, which relies on both arrays having
                // the same order and length; an unknown language gives en-US.
                return CultureInfo.GetCultureInfo(index >= 0 ? Cultures[index] : "en-US");
            }
            catch
            {
                // If the runtime cannot create the culture, formatting falls back on the invariant
                // culture.
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
