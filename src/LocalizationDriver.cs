using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Localization;

namespace frima.localization.driver
{
	/// <summary>
	/// Holds the current language and the text table read from the embedded Data/Localization.txt:
	/// tab-separated lines "section key en fr es de it" after a header line naming the language
	/// columns. An empty or missing cell falls back to English.
	/// </summary>
	public class LocalizationDriver
	{
		public const string DefaultLanguageCode = "en";
		const string ResourceSuffix = "Localization.txt";

		static LocalizationDriver s_Current;

		/// <summary>The driver LocalizationUtil and the components read; made on first use.</summary>
		public static LocalizationDriver Current
		{
			get { return s_Current ?? (s_Current = new LocalizationDriver()); }
		}

		public static readonly LanguageAndCulture[] Languages =
		{
			ELanguages.English, ELanguages.French, ELanguages.Spanish, ELanguages.German, ELanguages.Italian
		};

		/// <summary>Raised after the current language has changed.</summary>
		public event Action LanguageChanged;

		public LanguageAndCulture Language { get; private set; }

		Dictionary<string, int> m_Columns = new Dictionary<string, int>();
		Dictionary<string, string[]> m_Rows = new Dictionary<string, string[]>();

		public LocalizationDriver()
		{
			Language = ELanguages.English;
			Assembly assembly = typeof(LocalizationDriver).Assembly;
			string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(ResourceSuffix, StringComparison.Ordinal));
			if (name == null)
				throw new InvalidOperationException("LocalizationDriver: no embedded " + ResourceSuffix);
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name)))
				Load(reader.ReadToEnd());
		}

		void Load(string aTable)
		{
			bool header = true;
			foreach (string rawLine in aTable.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
					continue;
				string[] cells = line.Split('\t');
				if (header)
				{
					for (int i = 2; i < cells.Length; ++i)
						m_Columns[cells[i]] = i - 2;
					header = false;
					continue;
				}
				if (cells.Length < 3)
					throw new FormatException("LocalizationDriver: no text on line \"" + line + "\"");
				string[] texts = new string[cells.Length - 2];
				for (int i = 2; i < cells.Length; ++i)
					texts[i - 2] = cells[i].Replace("\\n", "\n");
				m_Rows[RowKey(cells[0], cells[1])] = texts;
			}
		}

		static string RowKey(string aSection, string aKey)
		{
			return aSection + "/" + aKey;
		}

		/// <summary>The key's text in the current language (English when it has none); null when the section has no such key.</summary>
		public string GetText(string aSection, string aKey)
		{
			string[] texts;
			if (aKey == null || !m_Rows.TryGetValue(RowKey(aSection, aKey), out texts))
				return null;
			int column;
			if (m_Columns.TryGetValue(Language.TwoLetterCode, out column) && column < texts.Length && texts[column].Length > 0)
				return texts[column];
			return texts[m_Columns[DefaultLanguageCode]];
		}

		/// <summary>Makes one of ELanguages' languages (matched by its two-letter code) current.</summary>
		public void SetLanguage(LanguageAndCulture aLanguage)
		{
			SetLanguage(aLanguage == null ? null : aLanguage.TwoLetterCode);
		}

		public void SetLanguage(string aTwoLetterCode)
		{
			LanguageAndCulture language = Languages.FirstOrDefault(l => l.TwoLetterCode == aTwoLetterCode);
			if (language == null)
				throw new ArgumentException("LocalizationDriver: not a game language: " + aTwoLetterCode);
			if (language == Language)
				return;
			Language = language;
			if (LanguageChanged != null)
				LanguageChanged();
		}
	}
}
