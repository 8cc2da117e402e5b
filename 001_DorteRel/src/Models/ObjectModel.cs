/*
 * Pairs a display name with an image string.
 */
using System;

namespace DorteRel.Models
{
    public class ObjectModel
    {
        public String Name { get; set; }
        public String Image { get; set; }
    }
}
