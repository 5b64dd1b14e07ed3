// Stand-in for the BepInEx 5 mod loader: only what the plug-in, the host and the tests call. The
// plug-in attribute, the plug-in base class with its settings file, and the settings themselves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        // The settings file is named after the plug-in's GUID.
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine(ConfigFile.Dossier, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // Stand-in only: the folder of the settings files, under the working folder unless a test sets it.
        public static string Dossier = Path.Combine("BepInEx", "config");

        private readonly string chemin;
        private readonly Dictionary<string, string> lues = new Dictionary<string, string>();
        private readonly List<(string Section, string Cle, string Description, Func<string> Valeur)> liees =
            new List<(string, string, string, Func<string>)>();

        public ConfigFile(string chemin)
        {
            this.chemin = chemin;
            string section = "";
            foreach (string ligne in File.Exists(chemin) ? File.ReadAllLines(chemin) : new string[0])
            {
                string texte = ligne.Trim();
                int egal = texte.IndexOf('=');
                if (texte.StartsWith("["))
                {
                    section = texte.Trim('[', ']');
                }
                else if (!texte.StartsWith("#") && egal > 0)
                {
                    lues[section + "." + texte.Substring(0, egal).Trim()] = texte.Substring(egal + 1).Trim();
                }
            }
        }

        // The value comes from the file where the key is set there and parses; the file is then
        // written back with every bound entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entree = new ConfigEntry<T> { Value = defaultValue };
            if (lues.TryGetValue(section + "." + key, out string texte) && Lire(texte, out T valeur))
            {
                entree.Value = valeur;
            }
            liees.Add((section, key, description, () => Ecrire(entree.Value)));

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(chemin)));
            File.WriteAllLines(chemin, liees.GroupBy(e => e.Section).SelectMany(g =>
                new[] { "[" + g.Key + "]" }.Concat(g.SelectMany(e => new[] { "", "# " + e.Description, e.Cle + " = " + e.Valeur() })).Append("")));
            return entree;
        }

        private static string Ecrire(object valeur) => valeur is bool oui ? (oui ? "true" : "false") : valeur.ToString();

        private static bool Lire<T>(string texte, out T valeur)
        {
            object lu = null;
            if (typeof(T) == typeof(bool) && bool.TryParse(texte, out bool oui))
            {
                lu = oui;
            }
            else if (typeof(T) == typeof(KeyboardShortcut) && Enum.TryParse(texte, out KeyCode touche) && Enum.IsDefined(touche))
            {
                lu = new KeyboardShortcut(touche);
            }
            valeur = lu is T t ? t : default;
            return lu != null;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        // True in the frame in which the key was pressed.
        public bool IsDown() => Input.GetKeyDown(MainKey);

        public override string ToString() => MainKey.ToString();
    }
}
