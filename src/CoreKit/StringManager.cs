using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A list of language names, such as "de" or "en-US".
	/// </summary>
	public class StringList : List<string>
	{
	}

	/// <summary>
	/// Looks the string named by id up in the resources named after a type; where none has it, s is
	/// returned.
	/// </summary>
	public abstract class StringManager
	{
		public static string Get(Type type, int id, string s)
		{
			return Find(type, id, CultureInfo.CurrentUICulture) ?? s;
		}

		public static string Get(StringList langs, Type type, int id, string s)
		{
			foreach(var lang in langs)
			{
				var found = Find(type, id, new CultureInfo(lang));
				if(found != null)
				{
					return found;
				}
			}
			return s;
		}

		/// <summary>
		/// Looks the string up in the system's installed UI language.
		/// </summary>
		public static string GetSL(Type type, int id, string s)
		{
			return Find(type, id, CultureInfo.InstalledUICulture) ?? s;
		}

		private static string Find(Type type, int id, CultureInfo culture)
		{
			try
			{
				return new ResourceManager(type).GetString(id.ToString(), culture);
			}
			catch(MissingManifestResourceException)
			{
				return null;
			}
		}
	}
}
