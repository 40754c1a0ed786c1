/*
 * Holds one front server's id, host and list of port numbers.
 */
namespace Data.Server {
    using System.Collections.Generic;

    public class FrontServerParameters {
        public string id;
        public List<int> port;
        public string host;
    } // FrontServerParameters
} // Data.Server
