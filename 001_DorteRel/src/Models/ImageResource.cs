/*
 * Holds an image's path, memo and text content. Image is excluded from JSON, so only the three
 * strings are serialized.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace DorteRel.Models
{
    public class ImageResource
    {
        public string Path { get; set; }
        public string Memo { get; set; }
        public string ImageContent { get; set; }

        [JsonIgnore]
        public ImageSource Image { get; set; }
    }
}
