/*
 * Holds one carousel slide: a title, body text, and an image path with its width and height.
 */
using System.Xml.Serialization;

namespace welviTec.Model
{


    public class CarouselData
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string ImagePath { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
    }
        

}
