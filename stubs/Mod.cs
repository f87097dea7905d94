// Stand-in for the game: a mod's content pack, its Mod class and its saved settings.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    /// <summary>
    /// The mod's folder. Making it loads the mod's keyed language files.
    /// </summary>
    public class ModContentPack
    {
        public ModContentPack(string rootDir)
        {
            Translator.LoadKeyed(rootDir);
        }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        /// <summary>
        /// Where settings files are kept; the host sets it.
        /// </summary>
        public static string ConfigFolder = "Config";

        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
        }

        private string SettingsFile => Path.Combine(ConfigFolder, "Mod_" + GetType().Name + ".xml");

        /// <summary>
        /// Reads the settings file on the first call, or gives the defaults where there is none,
        /// and returns that same object on every call.
        /// </summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsFile))
                    Scribe.Load(SettingsFile, modSettings);
            }
            return (T)modSettings;
        }

        public virtual void WriteSettings()
        {
            if (modSettings != null)
                Scribe.Save(SettingsFile, modSettings);
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        public virtual string SettingsCategory() => "";
    }

    internal static class Scribe
    {
        internal static XElement saving;
        internal static XElement loading;

        internal static void Save(string file, ModSettings settings)
        {
            saving = new XElement("ModSettings");
            try
            {
                settings.ExposeData();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                saving.Save(file);
            }
            finally
            {
                saving = null;
            }
        }

        internal static void Load(string file, ModSettings settings)
        {
            loading = XElement.Load(file);
            try
            {
                settings.ExposeData();
            }
            finally
            {
                loading = null;
            }
        }
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// Saving writes the value unless it equals the default; loading reads it back, or takes
        /// the default where the key is missing.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.saving != null && !Equals(value, defaultValue))
            {
                Scribe.saving.Add(new XElement(label, value));
            }
            else if (Scribe.loading != null)
            {
                XElement node = Scribe.loading.Element(label);
                value = node == null ? defaultValue : (T)Convert.ChangeType(node.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
