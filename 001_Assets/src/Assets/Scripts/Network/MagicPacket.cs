/*
 * Plain data holder for one packet: raw text, parsed key-value data, number, group flag, name, and
 * error description with a fatal flag.
 */
using System.Collections.Generic;

namespace Server
{
    public class XPacket
    {
        public string raw { get; set; }
        public Dictionary<string, object> data { get; set; }
        public int number { get; set; }
        public bool isGroup { get; set; }
        public string name { get; set; }
        public bool error { get; set; }
        public string descr { get; set; }
        public bool fatal { get; set; }
    }
} 
