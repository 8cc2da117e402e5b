/*
 * Identifies a zone by id and name and holds its vertices as one string.
 */
namespace DorteRel.Models
{
    public class Zone
    {
        public int ZoneId { get; set; }
        public string ZoneName { get; set; }
        public string Vertices { get; set; }
    }
}
