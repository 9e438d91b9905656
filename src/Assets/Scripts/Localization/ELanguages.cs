/*
 * Holds one shared LanguageAndCulture per supported language, each pairing a two-letter code with
 * a specific CultureInfo built when the class is first used.
 */
using frima.localization.driver;
using System.Globalization;

namespace Assets.Scripts.Localization
{
	///<summary>
	///	ELanguages list all languages that are handled by the game.
	/// </summary>
	public static class ELanguages
	{
		public static LanguageAndCulture English = new LanguageAndCulture("en", CultureInfo.CreateSpecificCulture("en-US"));
        /// <summary>
        /// French uses the Canadian culture fr-CA rather than fr-FR, so culture-sensitive
        /// formatting follows Canadian conventions.
        /// </summary>
        public static LanguageAndCulture French = new LanguageAndCulture("fr", CultureInfo.CreateSpecificCulture("fr-CA"));
        public static LanguageAndCulture Spanish = new LanguageAndCulture("es", CultureInfo.CreateSpecificCulture("es-ES"));
        public static LanguageAndCulture German = new LanguageAndCulture("de", CultureInfo.CreateSpecificCulture("de-DE"));
        public static LanguageAndCulture Italian = new LanguageAndCulture("it", CultureInfo.CreateSpecificCulture("it-IT"));
    }
}
