using System;
using System.IO;
using System.Reflection;
using Rendavan.Environment;
using Telrevex.Nls;

namespace Rendavan.Nls
{
	/// <summary>
	/// The strings the program shows. The language is the LanguageOverride setting when it is
	/// set, otherwise the default language; its table is the text resource Nls.&lt;language&gt;.txt
	/// of this assembly, and the strings that are the same in every language come from
	/// Nls.NoTranslated.txt.
	/// </summary>
	public class NlsResources
	{
		private static NlsResources instance = null;

		private string language;
		private StringTable translatedstrings;
		private StringTable notranslatedstrings;

		/// <summary>
		/// Throws LanguageNotFoundException when no table exists for the language, and
		/// ResourceNotLoadedException when a table cannot be read.
		/// </summary>
		private NlsResources(string language)
		{
			this.language = language.ToUpper();
			translatedstrings = Load(this.language);
			if (translatedstrings == null)
				throw new LanguageNotFoundException("No string table for the language " + this.language);
			notranslatedstrings = Load("NoTranslated");
			if (notranslatedstrings == null)
				throw new ResourceNotLoadedException("The string table NoTranslated is missing");
		}

		public static NlsResources Instance
		{
			get {
				if (instance == null) {
					string language = EnvironmentManager.Instance.LanguageOverride;
					if (language == null || language.Trim().Length == 0)
						language = EnvironmentManager.Instance.DefaultLanguage;
					instance = new NlsResources(language.Trim());
				}
				return instance;
			}
		}

		private static StringTable Load(string name)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Nls." + name + ".txt");
			if (stream == null)
				return null;
			try {
				using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
					return new StringTable(reader);
			} catch (IOException e) {
				throw new ResourceNotLoadedException("The string table " + name + " cannot be read", e);
			}
		}

		public StringTable TranslatedStrings
		{
			get { return translatedstrings; }
		}

		public StringTable NoTranslatedStrings
		{
			get { return notranslatedstrings; }
		}

		public string WelcomeText
		{
			get { return translatedstrings["WELCOME_MESSAGE_TEXT"]; }
		}

		public string WelcomeTextNoScheduler
		{
			get { return translatedstrings["WELCOME_MESSAGE_NO_SCHEDULER_TEXT"]; }
		}

		/// <summary>
		/// The notice shown before the pick list when the DisplayLicenseNotice setting is YES.
		/// </summary>
		public string License
		{
			get { return translatedstrings["LICENSE_NOTICE_TEXT"]; }
		}

		/// <summary>
		/// The language of the tables in use, e.g. EN.
		/// </summary>
		public string ActiveLanguage
		{
			get { return language; }
		}

		/// <summary>
		/// Readme, licence and title entries of a package are chosen in the language of the
		/// tables.
		/// </summary>
		public string LanguageForReadmeAndLicense
		{
			get { return language; }
		}
	}
}
