/*
 * Asks for data of one request kind, with the criteria given as string name and value pairs.
 */
using System.Collections.Generic;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class DataRequest
    {
        public DataRequestType RequestType { get; set; }
        public Dictionary<string, string> Criteria { get; set; }
    }
}
