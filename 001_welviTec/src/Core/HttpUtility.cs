using System;
using System.Collections.Generic;

namespace welviTec.Core
{
    /// <summary>
    /// Reads the parameters of a redirect URL: the part after '#' or '?'. A repeated key keeps its last value.
    /// </summary>
    public static class HttpUtility
    {
        public static Dictionary<string, string> ParseQueryString(string resp)
        {
            var result = new Dictionary<string, string>();
            int start = resp.IndexOfAny(new[] { '#', '?' });
            string query = start >= 0 ? resp.Substring(start + 1) : resp;

            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                string value = parts.Length > 1 ? parts[1] : "";
                result[Decode(parts[0])] = Decode(value);
            }
            return result;
        }

        static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
