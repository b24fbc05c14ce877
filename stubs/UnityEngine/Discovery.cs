// Stand-in for the Unity engine: NetworkDiscovery (legacy LAN discovery) listening for real UDP broadcasts, received broadcasts handed over on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class NetworkDiscovery : MonoBehaviour
    {
        readonly ConcurrentQueue<(string, string)> received = new ConcurrentQueue<(string, string)>();
        UdpClient udp;

        public int broadcastPort = 47777;
        public bool running { get; private set; }

        /// <summary>
        /// Unlike Unity's, this Initialize prepares no broadcast data and only reports whether
        /// discovery is stopped.
        /// </summary>
        public bool Initialize() => !running;

        // Listens on broadcastPort; several games on one machine can listen on the same port.
        public bool StartAsClient()
        {
            if (running) return false;
            UdpClient u = udp = new UdpClient();
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            u.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
            running = true;
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        UdpReceiveResult r = await u.ReceiveAsync();
                        // Unity filters by broadcast key and version; here every datagram is
                        // passed on as UTF-8 text.
                        received.Enqueue((r.RemoteEndPoint.Address.ToString(), Encoding.UTF8.GetString(r.Buffer)));
                    }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
            });
            return true;
        }

        public void StopBroadcast()
        {
            udp?.Close();
            udp = null;
            running = false;
        }

        protected void Update()
        {
            while (received.TryDequeue(out (string from, string data) b)) OnReceivedBroadcast(b.from, b.data);
        }

        protected void OnDestroy() { StopBroadcast(); }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}
