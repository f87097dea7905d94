// Stand-in for the game: its log, its startup attribute, its expansion flags and its translation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Verse
{
    public static class Log
    {
        public static void Message(string text) => Console.WriteLine("[Message] " + text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    /// <summary>
    /// The host runs the static constructor of each class that carries this, once, at startup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    /// <summary>
    /// Which expansions are active; the host sets them.
    /// </summary>
    public static class ModsConfig
    {
        public static bool BiotechActive { get; set; }
        public static bool IdeologyActive { get; set; }
    }

    public static class Translator
    {
        private static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>
        /// Reads a mod's Languages/English/Keyed/*.xml: LanguageData elements, one a key.
        /// </summary>
        internal static void LoadKeyed(string modRoot)
        {
            string folder = Path.Combine(modRoot, "Languages", "English", "Keyed");
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                foreach (XElement entry in XDocument.Load(file).Root.Elements())
                    keyed[entry.Name.LocalName] = entry.Value;
            }
        }

        /// <summary>
        /// The keyed text with {0}, {1}... filled from args in order; an unknown key comes back as
        /// itself.
        /// </summary>
        public static string Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out string found) ? found : key;
            for (int i = 0; i < args.Length; i++)
                text = text.Replace("{" + i + "}", args[i]?.ToString());
            return text;
        }
    }
}
