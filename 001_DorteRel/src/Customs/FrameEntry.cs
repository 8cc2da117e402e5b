/*
 * An Entry subclass that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace DorteRel.Customs
{
    public class FrameEntry : Entry
    {
        public FrameEntry ()
        {
        }
    }
}
