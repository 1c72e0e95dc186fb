/*
 * Passes string lookups to StringManager with this class's type, so ids resolve against its
 * strings; the overloads add an optional language list or use the GetSL lookup instead.
 */
using System;

using TELTATRO.CoreKit;

namespace TELTATRO.SQLiteKit
{
	internal abstract class LocalizedStrings : StringManager 
    {
        public static String Get(int id, string s)
        {
            return StringManager.Get(typeof(LocalizedStrings), id, s);
        }

        public static String Get(StringList langs, int id, string s)
        {
            return StringManager.Get(langs, typeof(LocalizedStrings), id, s);
        }

        public static string GetSL(int id, string s)
        {
            return StringManager.GetSL(typeof(LocalizedStrings), id, s);
        }
	}
}
