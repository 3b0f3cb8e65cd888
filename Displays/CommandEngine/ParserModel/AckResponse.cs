/*
 * Carries an acknowledgement as a pair: its kind and its status.
 */
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class AckResponse
    {
        public AckType AckType { get; set; }
        public AckStatus AckStatus { get; set; }
    }
}
