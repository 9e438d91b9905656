using System.Globalization;

namespace frima.localization.driver
{
	/// <summary>
	/// A language the texts exist in (its two-letter code, the column of the table) and the culture
	/// that formats numbers and dates for it.
	/// </summary>
	public class LanguageAndCulture
	{
		public string TwoLetterCode { get; private set; }
		public CultureInfo Culture { get; private set; }

		public LanguageAndCulture(string aTwoLetterCode, CultureInfo aCulture)
		{
			TwoLetterCode = aTwoLetterCode;
			Culture = aCulture;
		}

		public override string ToString()
		{
			return TwoLetterCode;
		}
	}
}
