/*
 * Extends Unity's NetworkDiscovery so several callbacks can watch each received broadcast. The
 * base handler runs first, then every registered handler in order of registration.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
public class CustomNetworkDiscovery : NetworkDiscovery {
    List<Handler> Handlers = new List<Handler> ();
    public override void OnReceivedBroadcast (string fromAddress, string data) {
        base.OnReceivedBroadcast (fromAddress, data);
        foreach (Handler handler in Handlers) {
            handler (fromAddress, data);
        }
    }
    public delegate void Handler (string fromAddress, string data);
    public void RegisterHandler (Handler Func) {
        Handlers.Add (Func);
    }
}
