/*
 * Carries one advertisement's title, image URL and website URL as three strings.
 */
namespace DorteRel.Models
{
    public class AdvertisementModel
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string WebsiteUrl { get; set; }
    }
}
