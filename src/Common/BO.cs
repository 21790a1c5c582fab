using System;

namespace Common
{
    /// <summary>
    /// Connection settings edited by ConnectionConfigurationView: the service endpoint and the STS.
    /// </summary>
    public class BO
    {
        public BO(String server, String port, String stsServer, String stsPort)
        {
            Server = server;
            Port = port;
            StsServer = stsServer;
            StsPort = stsPort;
        }

        public String Server { get; set; }
        public String Port { get; set; }
        public String StsServer { get; set; }
        public String StsPort { get; set; }

        /// <summary>True when the STS changed: it applies on the next start of the console</summary>
        public Boolean Restart { get; set; }
    }
}
