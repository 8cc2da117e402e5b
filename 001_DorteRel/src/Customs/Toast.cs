/*
 * Declares one contract, Show, for displaying a text message.
 */
using System;

namespace DorteRel.Customs
{
    public interface Toast
    {
        void Show(String message);
    }
}
