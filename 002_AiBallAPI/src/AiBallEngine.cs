using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace AiBallAPI
{
    public class AiBallEngine
    {
        /// <summary>
        /// List of all available aiBall connections
        /// </summary>
        private List<AiBallConnection> _connections = new List<AiBallConnection>();

        /// <summary>
        /// Adds a new aiBall connection with the given ip address.
        /// </summary>
        /// <param name="ip">The ip address of the aiBall device</param>
        /// <returns>"A new aiBall connection with the current aiBall engine</returns>
        public AiBallConnection AddAiBallConnection(string ip)
        {
            AiBallConnection conn = new AiBallConnection(ip);
            _connections.Add(conn);
            return conn;
        }

        public List<AiBallConnection> AllConnections
        {
            get
            {
                return _connections;
            }
        }

        /// <summary>
        /// Removes an existing aiBall connection
        /// </summary>
        /// <param name="address">IP Address of the aiBall device</param>
        /// <returns>True if the aiBall device with the given ip address has been found and removed from the list</returns>
        public bool RemoveAiBallConnection(string address)
        {
            AiBallConnection conn = null;
            foreach (AiBallConnection c in _connections) {
                if (c.IP.Equals(address))
                {
                    conn = c;
                    break;
                }
            }
            if (conn == null)
            {
                return false;
            }
            if (conn.Status == ConnectionStatus.Recording)
            {
                conn.StopRecording();
            }
            conn.Disconnect();
            _connections.Remove(conn);
            return true;
        }
        
        List<string> _ips = new List<string>();

        /// <summary>
        /// Finds all aiBall instances on the current subnet
        /// </summary>
        /// <param name="timeoutInMs">how long the search should go before timing out and 
        ///  returning all discovered aiBalls.</param>
        /// <returns> list of ip addresses (x.y.z.h) representing aiBall devices
        ///  on the current subnet.</returns>
        public string[] SearchForAiBalls(int timeoutInMs)
        {
            _ips.Clear();

            Thread listener = new Thread(ServerListener);
            try
            {
                // The reply port is bound before the query goes out, so no early reply is lost.
                IPEndPoint localipep = new IPEndPoint(IPAddress.Any, GlobalConfig.AIBALL_QUERY_RESPONSE_PORT);
                newsock = new UdpClient(localipep);
                listener.Start();
                var buffer = new byte[60];
                var client = new UdpClient(GlobalConfig.AIBALL_QUERY_ADDRESS, GlobalConfig.AIBALL_QUERY_PORT);
                buffer = Encoding.ASCII.GetBytes(GlobalConfig.AIBALL_QUERY_REQUEST_STRING);
                client.Send(buffer, buffer.Length);
                client.Close();
                // Responses are accepted only while this sleep lasts.
                Thread.Sleep(timeoutInMs);

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Abort and closing the socket end the listener blocked in Receive, also after an
                // error.
                if (listener.IsAlive)
                {
                    listener.Abort();
                }
                if (newsock != null)
                {
                    newsock.Close();
                }
            }
            lock (_ips)
            {
                return _ips.ToArray();
            }
        }
        UdpClient newsock;
        /// <summary>
        /// Runs on the socket bound by SearchForAiBalls until aborted; each responding address is
        /// recorded once.
        /// </summary>
        private void ServerListener()
        {
            byte[] receiveData = new byte[60];
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);

            while (true)
            {
                receiveData = newsock.Receive(ref sender);
                String sentence = Encoding.ASCII.GetString(receiveData, 0, receiveData.Length);
                String quality = "80";
                try
                {
                    // Characters 16..23 of the reply are read as a quality value that defaults to
                    // "80".
                    quality = (sentence.Substring(16,8));
                    quality = quality.Trim();
                    if (quality.Length == 0)
                        quality = "80";
                } 
                catch (Exception ex){}
                try
                {
                    IPAddress ipadd = sender.Address;
                    String ip = ipadd.ToString();

                    lock (_ips)
                    {
                        if (!_ips.Contains(ip))
                        {
                            _ips.Add(ip);
                        }
                    }
                }
                catch (Exception ex){}
            }
        }
    }
}
