using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Meldevio
{
    /// <summary>
    /// The languages an application has been translated into, and the language it starts in.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Returns the cultures for which a satellite assembly, culture\name.resources.dll, stands
        /// beside the given assembly, in name order. Folders that are no culture or hold no
        /// satellite are left out.
        /// </summary>
        public static List<CultureInfo> GetAvailableLanguages(string assemblyFileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(assemblyFileName));
            string satellite = Path.GetFileNameWithoutExtension(assemblyFileName) + ".resources.dll";

            var cultures = new Dictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                if (culture.Name != "")
                    cultures[culture.Name] = culture;

            var languages = new List<CultureInfo>();
            foreach (string folder in Directory.GetDirectories(dir))
            {
                CultureInfo culture;
                if (cultures.TryGetValue(Path.GetFileName(folder), out culture) && File.Exists(Path.Combine(folder, satellite)))
                    languages.Add(culture);
            }
            languages.Sort((culture1, culture2) => string.CompareOrdinal(culture1.Name, culture2.Name));
            return languages;
        }

        /// <summary>
        /// Sets the UI language the application starts in, for the calling thread and as the
        /// default of new threads. Null or empty takes the user's regional format culture.
        /// </summary>
        public static void SetInitial(string language)
        {
            CultureInfo culture = string.IsNullOrEmpty(language) ? CultureInfo.CurrentCulture : new CultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
