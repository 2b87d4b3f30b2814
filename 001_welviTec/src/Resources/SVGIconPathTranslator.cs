/*
 * Adds a '-es' suffix before '.svg' when the language part of the app culture is 'es', so
 * 'home.svg' becomes 'home-es.svg' under 'es-MX'; other cultures leave the name unchanged.
 */
using System;
using System.Text.RegularExpressions;

namespace welviTec.Resources
{
    public class SVGIconPathTranslator
    {
        public static string TranslatePath(string iconPath)
        {
            string[] iconPathParts = Regex.Split(iconPath, ".svg");
            string culture = "";
            // TranslateExtension sets this culture name on iOS and Android; while it is null, no
            // suffix is added.
            if (App.Current.CultureInfo != null)
            {
                string[] cultureParts = App.Current.CultureInfo.Split('-');
                if (cultureParts[0] != null)
                {
                    if (cultureParts[0] == "es")
                    {
                        culture = "-es";
                    }
                        
                }
            }
            return iconPathParts[0] + culture + ".svg";
           
        }

    }
}
