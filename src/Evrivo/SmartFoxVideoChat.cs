/*
 * Streams webcam frames from the master client and microphone samples from the other clients
 * through a SmartFox room. Sending happens in Update at the rates stored in PlayerPrefs, and only
 * while the "phase" room variable is 1. SendPartsV and SendPartsA split each payload into parts
 * tagged with a frame id, a part count and a part index. OnReceivePartV and OnReceivePartA rebuild
 * those parts into Frame objects before showing the image or playing the audio. When phase turns
 * 1, the master publishes the aspect and video-enabled room variables that every client reacts to
 * in OnRoomVariablesUpdate. The component lives across scene loads and destroys itself outside the
 * "Play" and "Room" scenes.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Sfs2X.Core;

namespace Evrivo {
    public class SmartFoxVideoChat : MonoBehaviour {

        /// <summary>
        /// When false, Start raises the part size so that each payload goes out as a single part.
        /// When true, each part carries a "u" flag and SendToRoom is passed true.
        /// </summary>
        public static bool USE_UDP;

        /// <summary>
        /// Each setting getter works the same way: if the key is missing, it writes the default
        /// through the setter and returns it. For example, the first read here stores 15, and later
        /// reads return the stored value.
        /// </summary>
        public static int WC_FPS_VIDEO {
            get {
                if (PlayerPrefs.HasKey("WC_FPS_VIDEO"))
                    return PlayerPrefs.GetInt("WC_FPS_VIDEO");
                return WC_FPS_VIDEO = 15;
            }
            set {
                PlayerPrefs.SetInt("WC_FPS_VIDEO", value);
            }
        }
        public static int WC_FPS_AUDIO {
            get {
                if (PlayerPrefs.HasKey("WC_FPS_AUDIO"))
                    return PlayerPrefs.GetInt("WC_FPS_AUDIO");
                return WC_FPS_AUDIO = 10;
            }
            set {
                PlayerPrefs.SetInt("WC_FPS_AUDIO", value);
            }
        }
        public static int WC_WIDTH {
            get {
                if (PlayerPrefs.HasKey("WC_WIDTH"))
                    return PlayerPrefs.GetInt("WC_WIDTH");
                return WC_WIDTH = 128;
            }
            set {
                PlayerPrefs.SetInt("WC_WIDTH", value);
            }
        }
        public static int WC_HEIGHT {
            get {
                if (PlayerPrefs.HasKey("WC_HEIGHT"))
                    return PlayerPrefs.GetInt("WC_HEIGHT");
                return WC_HEIGHT = 128;
            }
            set {
                PlayerPrefs.SetInt("WC_HEIGHT", value);
            }
        }
        public static int WC_QUALITY {
            get {
                if (PlayerPrefs.HasKey("WC_QUALITY"))
                    return PlayerPrefs.GetInt("WC_QUALITY");
                return WC_QUALITY = 50;
            }
            set {
                PlayerPrefs.SetInt("WC_QUALITY", value);
            }
        }
        /// <summary>
        /// Stored as 1 or -1, so any stored value other than 1 reads as false.
        /// </summary>
        public static bool WC_VIDEO_ENABLED {
            get {
                if (PlayerPrefs.HasKey("WC_VIDEO_ENABLED"))
                    return PlayerPrefs.GetInt("WC_VIDEO_ENABLED") == 1;
                return WC_VIDEO_ENABLED = true;
            }
            set {
                PlayerPrefs.SetInt("WC_VIDEO_ENABLED", value ? 1 : -1);
            }
        }

        /// <summary>
        /// Part size in bytes for video; audio uses a quarter of it because a float is 4 bytes, so
        /// 800 gives 200 samples per part. The field is static, so the larger value set in Start
        /// stays for the rest of the process.
        /// </summary>
        private static int MAX_BYTEARRAY_SIZE = 800;
        private EvrivoSFS SERVER;
        private float videoTimer;
        private float audioTimer;
        public RawImage rawImage;
        private Texture2D mainTexture;

        /// <summary>
        /// Reads room variables through SERVER, so it needs Start to have run first.
        /// </summary>
        [HideInInspector]
        public bool videoActivated {
            get {
                return SERVER.GetIntRV("phase") == 1 && SERVER.GetBoolRV("vc_videoenabled");
            }
        }

        private byte FRAME_ID;
        /// <summary>
        /// Wraps after 254: 253 becomes 254, and 254 becomes 0. Ids therefore run from 0 to 254,
        /// and the first id sent is 1. Audio and video share this one counter.
        /// </summary>
        private byte GetNewFrameID() {
            return (FRAME_ID = (byte)(FRAME_ID + 1 < 255 ? FRAME_ID + 1 : 0));
        }

        /// <summary>
        /// An EvrivoSFS must already be in the scene, because its events are subscribed right after
        /// the lookup. The 8x8 texture is only a placeholder that LoadImage later replaces.
        /// </summary>
        private void Start() {
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
            DontDestroyOnLoad(gameObject);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            rawImage.texture = mainTexture = new Texture2D(8, 8);

            SERVER = FindObjectOfType<EvrivoSFS>();
            SERVER.OnReceiveExtension += OnReceiveExtension;
            SERVER.OnRoomVariablesUpdate += OnRoomVariablesUpdate;
            if (!USE_UDP)
                MAX_BYTEARRAY_SIZE = 100000000;
        }
        /// <summary>
        /// Unsubscribing from the static sceneLoaded event and from the server keeps them from
        /// calling back into a destroyed component. The Unity bool check also skips a server that
        /// has already been destroyed.
        /// </summary>
        private void OnDestroy() {
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
            if (SERVER) {
                SERVER.OnReceiveExtension -= OnReceiveExtension;
                SERVER.OnRoomVariablesUpdate -= OnRoomVariablesUpdate;
            }
        }
        private void Update() {
            // Sending needs a connection, a joined room with at least one user, and phase 1.
            if (!SERVER || !SERVER.IsConnected || SERVER.sfs.JoinedRooms.Count <= 0 || SERVER.sfs.LastJoinedRoom.UserCount < 1 || SERVER.GetIntRV("phase") != 1)
                return;


            // Non-master clients only send audio and then return, so only the master ever sends
            // video.
            if (!SERVER.IsMaster) {
                // At 10 fps the interval is 0.1 s. Setting the timer back to 0 drops any
                // overshoot, so the real rate can fall slightly below the target.
                if ((audioTimer += Time.deltaTime) > 1f / WC_FPS_AUDIO) {
                    audioTimer = 0f;

                    float[] data = WebCamService.GetMicrophoneData(0);
                    if (data != null) {
                        SFSObject obj = new SFSObject();
                        obj.PutFloatArray("d", data);
                        // The sender id lets receivers keep separate audio frames for each sender.
                        obj.PutInt("i", SERVER.sfs.MySelf.Id);
                        if (USE_UDP)
                            obj.PutBool("u",USE_UDP);
                        SendPartsA(obj);
                    }
                }
                return;
            }

            if (!videoActivated)
                return;

            // The master decodes its own encoded frame into mainTexture as a local preview before
            // sending the same bytes.
            if ((videoTimer += Time.deltaTime) > 1f / WC_FPS_VIDEO) {
                videoTimer = 0f;

                SFSObject obj = new SFSObject();
                byte[] data = WebCamService.GetWebCamTexture(0, WC_WIDTH, WC_HEIGHT, WC_FPS_VIDEO, WC_QUALITY);
                mainTexture.LoadImage(data);
                obj.PutByteArray("d", new ByteArray(data));
                SendPartsV(obj);
            }
        }

        /// <summary>
        /// Camera.main can change with each scene, so the canvas camera is reassigned. Destroying
        /// the object outside "Play" and "Room" also runs OnDestroy, which removes the
        /// subscriptions.
        /// </summary>
        private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
            GetComponent<Canvas>().worldCamera = Camera.main;
            rawImage.gameObject.SetActive(scene.name == "Play");
            if (scene.name != "Play" && scene.name != "Room")
                Destroy(gameObject);
        }

        /// <summary>
        /// One object is reused for every part: "fi", "p" and "u" are set once, and "pi" and "d"
        /// are overwritten before each send. For example, 2000 bytes at 800 per part gives
        /// ceil(2.5) = 3 parts of 800, 800 and 400 bytes. Empty data gives 0 parts, so nothing is
        /// sent, but a frame id is still used up.
        /// </summary>
        private void SendPartsV(ISFSObject obj) {
            if (!SERVER || SERVER.sfs.JoinedRooms.Count == 0)
                return;
            byte[] data = obj.GetByteArray("d").Bytes;
            int partsCount = (int)Math.Ceiling(data.Length / (float)MAX_BYTEARRAY_SIZE);
            obj.PutByte("fi", GetNewFrameID());
            obj.PutInt("p", partsCount);
            if (USE_UDP)
                obj.PutBool("u", USE_UDP);
            for (int i = 0; i < partsCount; i++) {
                obj.PutInt("pi", i);
                obj.PutByteArray("d", new ByteArray(data.SubArray(i * MAX_BYTEARRAY_SIZE, MAX_BYTEARRAY_SIZE)));
                SERVER.SendToRoom("v", obj, USE_UDP);
            }
        }

        /// <summary>
        /// Parts here are counted in floats: with 200 floats per part, 1024 samples give ceil(5.12)
        /// = 6 parts, and the last one holds 24.
        /// </summary>
        private void SendPartsA(ISFSObject obj) {
            if (!SERVER || SERVER.sfs.JoinedRooms.Count == 0)
                return;
            int chunkMaxSize = MAX_BYTEARRAY_SIZE / 4;
            float[] data = obj.GetFloatArray("d");
            int partsCount = (int)Math.Ceiling(data.Length / (float)chunkMaxSize);
            obj.PutByte("fi", GetNewFrameID());
            obj.PutInt("p", partsCount);
            if (USE_UDP)
                obj.PutBool("u", USE_UDP);
            for (int i = 0; i < partsCount; i++) {
                obj.PutInt("pi", i);
                obj.PutFloatArray("d", data.SubArray(i * chunkMaxSize, chunkMaxSize));
                SERVER.SendToRoom("a", obj, USE_UDP);
            }
        }

        private void OnRoomVariablesUpdate(List<string> rvNames) {
            // The return inside the lambda skips only that name, not the rest of the list.
            rvNames.ForEach(rvName => {
                RoomVariable rv = SERVER.GetRV(rvName);
                if (rv == null)
                    return;
                switch (rv.Name) {
                    case "vc_aspectratio":
                        // Needs a ScaleToAspect on the same object as rawImage.
                        rawImage.GetComponent<ScaleToAspect>().Scale((float)rv.GetDoubleValue());
                        break;
                    case "vc_videoenabled":
                        rawImage.gameObject.SetActive(videoActivated);
                        if (!videoActivated)
                            WebCamService.StopWebCam();
                        break;
                    case "phase":
                        // When the master publishes these two variables, every client's handler
                        // runs the matching cases above.
                        if (rv.GetIntValue() == 1 && SERVER.IsMaster) {
                            SERVER.SetRV("vc_aspectratio", (double)Camera.main.aspect);
                            SERVER.SetRV("vc_videoenabled", WC_VIDEO_ENABLED);
                            rawImage.gameObject.SetActive(WC_VIDEO_ENABLED);
                        }
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Messages other than "a" and "v" are ignored.
        /// </summary>
        private void OnReceiveExtension(string message, ISFSObject obj) {
            switch (message) {
                case "a":
                    OnReceivePartA(obj);
                    break;
                case "v":
                    OnReceivePartV(obj);
                    break;
            }
        }

        /// <summary>
        /// Video frames are keyed by frame id alone, while audio keys also include the sender.
        /// </summary>
        private Dictionary<int, Frame<byte>> receivedVideoFrames = new Dictionary<int, Frame<byte>>();
        private Dictionary<int, Frame<float>> receivedAudioFrames = new Dictionary<int, Frame<float>>();

        /// <summary>
        /// Requiring 0 &lt;= pi &lt; p keeps the later write into the parts list in range, and p
        /// &gt; 0 guarantees a frame is never empty.
        /// </summary>
        private static bool IsValidPart(ISFSObject obj) {
            if (!obj.ContainsKey("fi") || !obj.ContainsKey("p") || !obj.ContainsKey("pi") || !obj.ContainsKey("d"))
                return false;
            int partsCount = obj.GetInt("p");
            int partIndex = obj.GetInt("pi");
            return partsCount > 0 && partIndex >= 0 && partIndex < partsCount;
        }

        private void OnReceivePartV(ISFSObject obj) {
            if (!IsValidPart(obj))
                return;
            ByteArray bytes = obj.GetByteArray("d");
            if (bytes == null || bytes.Bytes == null)
                return;
            int frameID = obj.GetByte("fi");
            int partsCount = obj.GetInt("p");
            // The first part that arrives sets the frame's size from its own "p". A later part
            // with a different count, such as one from a reused id, is dropped by the size check
            // below.
            if (!receivedVideoFrames.ContainsKey(frameID))
                receivedVideoFrames.Add(frameID, new Frame<byte>(partsCount, obj.ContainsKey("i") ? obj.GetInt("i") : 0));

            Frame<byte> frame = receivedVideoFrames[frameID];
            if (frame.parts.Count != partsCount)
                return;
            frame.parts[obj.GetInt("pi")] = bytes.Bytes;

            // Once every slot is filled, the parts are joined in index order. The image is shown
            // only while video is active.
            if (frame.parts.TrueForAll(p => p != null)) {
                if (videoActivated)
                    mainTexture.LoadImage(frame.GetData());
                receivedVideoFrames.Remove(frameID);
                // Keys are copied with ToList because removing entries while enumerating the
                // dictionary would throw. Removing every frame created no later than this one
                // drops stale frames whose parts never arrived.
                receivedVideoFrames.Keys.ToList().ForEach(k => {
                    if (receivedVideoFrames[k].creationTime <= frame.creationTime)
                        receivedVideoFrames.Remove(k);
                });
            }
        }

        private void OnReceivePartA(ISFSObject obj) {
            if (!IsValidPart(obj))
                return;
            float[] samples = obj.GetFloatArray("d");
            if (samples == null)
                return;
            // Each phone numbers its own frames, so the sender is part of the key.
            int owner = obj.ContainsKey("i") ? obj.GetInt("i") : 0;
            // For example, owner 3 with fi 7 gives 7 + 768 = 775. The byte id fills the low 8
            // bits.
            int frameID = obj.GetByte("fi") + (owner << 8);
            int partsCount = obj.GetInt("p");
            if (!receivedAudioFrames.ContainsKey(frameID))
                receivedAudioFrames.Add(frameID, new Frame<float>(partsCount, owner));
            Frame<float> frame = receivedAudioFrames[frameID];
            if (frame.parts.Count != partsCount)
                return;
            frame.parts[obj.GetInt("pi")] = samples;
            if (frame.parts.TrueForAll(p => p != null)) {
                WebCamService.PlayMicrophoneData(frame.GetData(), frame.owner);
                receivedAudioFrames.Remove(frameID);
                receivedAudioFrames.Keys.ToList().ForEach(k => {
                    // Cleanup is limited to the same sender, so other senders' unfinished frames
                    // are kept.
                    if (receivedAudioFrames[k].owner == frame.owner && receivedAudioFrames[k].creationTime <= frame.creationTime)
                        receivedAudioFrames.Remove(k);
                });
            }
        }
    }

    /// <summary>
    /// Holds one payload's parts, indexed by part number. creationTime decides which older frames
    /// are discarded.
    /// </summary>
    public class Frame<T> {

        public DateTime creationTime;
        public List<T[]> parts;
        public int owner;
        public Frame(int partsCount, int owner) {
            this.owner = owner;
            creationTime = DateTime.Now;
            // Pre-filled with nulls, so assigning by index works and a null slot means that part
            // is still missing.
            parts = new List<T[]>(partsCount);
            for (int i = 0; i < partsCount; i++)
                parts.Add(null);
        }
        public T[] GetData() {
            // Concatenates the parts from left to right; for example, parts of 800, 800 and 400
            // give 2000 elements. Aggregate throws on an empty list, which IsValidPart prevents by
            // requiring p > 0.
            return parts.Aggregate((a, b) => a.Concat(b).ToArray());
        }
    }
    public static class SubArrayClass {
        public static T[] SubArray<T>(this T[] data, int index, int length) {
            // Clamps the length so the last chunk can be shorter; for example, length 2000 with
            // index 1600 and length 800 copies 400.
            if (data.Length < index + length)
                length = data.Length - index;
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
