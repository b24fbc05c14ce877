// Stand-in for the Unity engine: NetworkDiscovery (legacy LAN discovery) over real UDP broadcast, received broadcasts handed over on the frame loop.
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
        float nextSend;

        public int broadcastPort = 47777;
        public string broadcastData = "HELLO";
        public bool running { get; private set; }
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        public bool Initialize() => !running;

        // Listens on broadcastPort; several games on one machine can listen on the same port.
        public bool StartAsClient()
        {
            if (running) return false;
            UdpClient u = udp = new UdpClient();
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            u.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
            running = isClient = true;
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        UdpReceiveResult r = await u.ReceiveAsync();
                        received.Enqueue((r.RemoteEndPoint.Address.ToString(), Encoding.UTF8.GetString(r.Buffer)));
                    }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
            });
            return true;
        }

        // Sends broadcastData to the LAN every second (to the loopback network when there is no LAN).
        public bool StartAsServer()
        {
            if (running) return false;
            udp = new UdpClient { EnableBroadcast = true };
            running = isServer = true;
            nextSend = Time.time;
            return true;
        }

        public void StopBroadcast()
        {
            udp?.Close();
            udp = null;
            running = isServer = isClient = false;
        }

        protected void Update()
        {
            if (isServer && Time.time >= nextSend)
            {
                nextSend = Time.time + 1f;
                byte[] msg = Encoding.UTF8.GetBytes(broadcastData);
                try { udp.Send(msg, msg.Length, new IPEndPoint(IPAddress.Broadcast, broadcastPort)); }
                catch (SocketException)
                {
                    try { udp.Send(msg, msg.Length, new IPEndPoint(IPAddress.Parse("127.255.255.255"), broadcastPort)); } catch (SocketException) { }
                }
            }
            while (received.TryDequeue(out (string from, string data) b)) OnReceivedBroadcast(b.from, b.data);
        }

        protected void OnDestroy() { StopBroadcast(); }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}
