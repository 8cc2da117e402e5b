/*
 * Error body read from failed requests; WebService returns its Message to the caller as the result
 * text.
 */
namespace DorteRel.Models
{
    public class GeneralError
    {
        public string Message { get; set; }
    }
}
