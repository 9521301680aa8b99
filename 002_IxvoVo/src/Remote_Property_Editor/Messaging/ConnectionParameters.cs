/*
 * Plain holder for the settings needed to reach a message service: transport type, host, port and
 * service name, with a getter and setter for each.
 */
namespace Remote_Property_Editor.Messaging
{
    public class ConnectionParameters
    {

        private string transportType;
        private string host;
        private int port;
        private string serviceName;

        public string getTransportType()
        {
            return this.transportType;
        }

        public void setTransportType(string transportType)
        {
            this.transportType = transportType;
        }

        public string getHost()
        {
            return host;
        }

        public void setHost(string hostName)
        {
            this.host = hostName;
        }

        public int getPort()
        {
            return port;
        }

        public void setPort(int port)
        {
            this.port = port;
        }

        public string getServiceName()
        {
            return this.serviceName;
        }

        public void setServiceName(string serviceName)
        {
            this.serviceName = serviceName;
        }

        public string getConnectionUri()
        {
            // Joins transport type, host and port with colons, so "tcp", "localhost" and 5000 give
            // "tcp:localhost:5000". Unset fields give "::0", because null strings format as empty
            // and the port defaults to 0. The service name is left out and is passed separately.
            return string.Format("{0}:{1}:{2}", this.getTransportType(), this.getHost(), this.getPort());
        }

    }

}
