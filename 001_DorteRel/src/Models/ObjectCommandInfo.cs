/*
 * Records a device's last command: its text, when it was received and executed, its execution
 * status and memo, plus its SIM and GPS identifiers, model, lock flags and current mode. The
 * nullable dates and flags let each of these values be absent.
 */
using System;

namespace DorteRel.Models
{
    public class ObjectCommandInfo
    {
        public int Id { get; set; }
        public string SimImei { get; set; }
        public string GpsImei { get; set; }
        public string LastCommandFromAPP { get; set; }
        public DateTime? LastCommandRevDate { get; set; }
        public string LastCommandMemo { get; set; }
        public string LastCommandExcutedSatus { get; set; }
        public DateTime? LastCommandExcutedDate { get; set; }
        public bool? locked { get; set; }

        public string Model { get; set; }
        public bool? needProcessLock { get; set; }
        public string CurrentMode { get; set; }

        public string Memo { get; set; }
    }
}
