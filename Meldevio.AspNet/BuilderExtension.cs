/*
 * Registers ASP.NET Core request localization with the cultures reported for the given assembly
 * file as supported cultures, making sure the default language is among them and is the fallback
 * request culture.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using System.Linq;

namespace Meldevio.AspNet
{
	public static class BuilderExtension
	{
        public static void UseRequestLocalizationWithAvailableLanguages(this IApplicationBuilder app, string assemblyFileName, string defaultLanguage)
        {
			var availableLanguages = Language.GetAvailableLanguages(assemblyFileName).ToList();
			// Names must match exactly, so "en" does not cover "en-US"; a missing default is
			// inserted first.
			if (availableLanguages.Find(culture => culture.Name == defaultLanguage) == null)
			{
				availableLanguages.Insert(0, new System.Globalization.CultureInfo(defaultLanguage));
			}

			RequestLocalizationOptions localizationOptions = new RequestLocalizationOptions
			{
				DefaultRequestCulture = new RequestCulture(defaultLanguage),
				SupportedCultures = availableLanguages,
				SupportedUICultures = availableLanguages
			};

			app.UseRequestLocalization(localizationOptions);
		}
	}
}
