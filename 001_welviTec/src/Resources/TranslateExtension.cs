/*
 * A XAML markup extension that turns the resource key in Text into its localized string from
 * AppResources, and returns the key itself when no entry exists.
 */
using System;
using System.Text;
using Xamarin.Forms.Xaml;
using System.Resources;
using System.Reflection;
using Xamarin.Forms;

namespace welviTec.Resources
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        
        readonly System.Globalization.CultureInfo ci;
        const string ResourceId = "welviTec.Resources.AppResources";

        public TranslateExtension()
        {
           
            if ((Device.RuntimePlatform == Device.iOS) || (Device.RuntimePlatform == Device.Android))
            {
                // On iOS and Android the platform locale service supplies the culture, and its
                // name is published to App.Current.CultureInfo for SVGIconPathTranslator to read.
                // On other platforms ci stays null, so lookups use the current UI culture.
                ci = DependencyService.Get<ILocale>().GetCurrentCultureInfo();
                App.Current.CultureInfo = ci.Name;
            }
            else
            {
                ci = null;
            }
        }


        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }
            ResourceManager resmgr = new ResourceManager(ResourceId,
                typeof(TranslateExtension).GetTypeInfo().Assembly);

            var translation = resmgr.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }
            return translation;
        }
    }
}
