/*
 * Describes a music release, with length and date-format annotations on its fields, and maps
 * release type codes to localized group names. ReleasePageTitle joins the title and artist, so
 * title 'A' with artist 'B' gives 'A by B'.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace welviTec.Model
{
    public class Release
    {
    
        public int ReleaseId { get; set; }

        /// <summary>
        /// StringLength sets the maximum accepted length for components that honour data
        /// annotations; it does not truncate the stored value.
        /// </summary>
        [StringLength(100)]
        public string ProviderReleaseId { get; set; }

        [StringLength(15)]
        public string ReleaseType { get; set; }

        [StringLength(100)]
        public string ProviderArtistId { get; set; }

        public int? Provider { get; set; }

        [StringLength(255)]
        public string Artist { get; set; }

        [StringLength(400)]
        public string Title { get; set; }

        public string ReleasePageTitle
        {
            get
            {
                return this.Title + " by " + this.Artist;
            }
        }

        public int NumberOfTracks { get; set; }

        [StringLength(255)]
        public string Artwork { get; set; }

        [StringLength(400)]
        public string AvailableMarkets { get; set; }

        /// <summary>
        /// DataType.Date and the day-month-year DisplayFormat affect rendering and editing in
        /// components that are aware of data annotations; they do not affect the value itself.
        /// </summary>
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateReleased { get; set; }

        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateAdded { get; set; }

        public bool DeleteFlag { get; set; }

        public Assembly SvgAssembly
        {
            get
            {
                return typeof(App).GetTypeInfo().Assembly;
            }
        }
    }

    public static class ReleaseType
    {
        public const string Single = "SINGLE";
        public const string Album = "ALBUM";
        public const string Compilation = "COMPILATION";

        public static string GetReleaseTypeName(string type)
        {
            // Any value other than the three constants, including null, falls to the default and
            // yields an empty string. Matching is exact and case-sensitive, so 'album' is not
            // recognised.
            switch(type)
            {
                case ReleaseType.Album:
                    return Resources.AppResources.ReleaseTypeAlbums;
                case ReleaseType.Single:
                    return Resources.AppResources.ReleaseTypeSinglesEPs;
                case ReleaseType.Compilation:
                    return Resources.AppResources.ReleaseTypeCompilations;
                default:
                    return "";
            }
        }
    }

    
}
