/*
 * Holds an artist's id, name, image, Spotify id and optional festival stage date; ImageSource
 * substitutes a placeholder file name when Image is null.
 */
using System;

namespace welviTec.Model
{
    public class Artist
    {
        public int ArtistId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string SpotifyId { get; set; }
        public DateTime? FestivalStageDate { get; set; }

        public string ImageSource
        {
            get
            {
                if (Image == null)
                {
                    return "noimage.png";
                }

                return this.Image;
            }
        }
    }
}
