/*
 * Command definition that WebService.GetCommands loads and caches in Helper.myCommands, holding
 * labels, warning texts and the command string to send.
 */
namespace DorteRel.Models
{
    public class GPSCommand
    {
        public int Id { get; set; }
        public string Model { get; set; }                

        public string ButtonLabel { get; set; }        

        /// <summary>
        /// Nullable, so a missing or null JSON value stays null rather than becoming false.
        /// </summary>
        public bool? NeedChoosePeriod { get; set; }
        public string ChoosePeriod { get; set; }                

        public string Details { get; set; }
        public string ClickWarningMsg { get; set; }
        public string ClickWarningMsgAgain { get; set; }
        public string CommandToSend { get; set; }
        public string ChoosePeriodLabel { get; set; }
    }
}
