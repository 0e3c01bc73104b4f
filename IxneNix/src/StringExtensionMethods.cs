using System;

namespace IxneNix
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Replaces the first occurence of search with replace and returns the new string
        /// </summary>
        /// <param name="text"></param>
        /// <param name="search"></param>
        /// <param name="replace"></param>
        /// <returns></returns>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            // Uses the culture-sensitive IndexOf. An empty search matches at 0, so replace is
            // prepended. Text without a match is returned unchanged.
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }


}
