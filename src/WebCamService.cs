/*
 * Captures camera and microphone data and plays received sound. The first call of each getter
 * starts its device, and later calls reuse it. One getter returns the current frame as JPG bytes,
 * and the other returns the samples recorded since the previous call. Received samples play
 * through one AudioSource per owner id, and RemoveAudio drops the sources of ids no longer listed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WebCamService
{
    public static int MicrophoneFrequency = 8000;

    static WebCamTexture webCamTexture;
    static Texture2D frame;
    static AudioClip microphoneClip;
    static int microphonePosition;
    static Dictionary<int, AudioSource> audioSources = new Dictionary<int, AudioSource>();   // Um por jogador

    public static void StopWebCam()
    {
        if (webCamTexture != null)
        {
            webCamTexture.Stop();
            webCamTexture = null;
        }
    }

    // Liga a câmera na primeira chamada e devolve o quadro atual em JPG
    public static byte[] GetWebCamTexture(int device, int width, int height, int fps, int quality)
    {
        if (webCamTexture == null)
        {
            // The device index, size and fps only count on this first call; later calls ignore
            // them until StopWebCam clears the texture.
            webCamTexture = new WebCamTexture(WebCamTexture.devices[device].name, width, height, fps);
            webCamTexture.Play();
        }

        // The buffer follows the camera's own reported size, which can differ from the size asked
        // for.
        if (frame == null || frame.width != webCamTexture.width || frame.height != webCamTexture.height)
        {
            frame = new Texture2D(webCamTexture.width, webCamTexture.height);
        }

        frame.SetPixels(webCamTexture.GetPixels());
        frame.Apply();
        return frame.EncodeToJPG(quality);
    }

    // Liga o microfone na primeira chamada e devolve o que foi gravado desde a última (null se nada)
    public static float[] GetMicrophoneData(int device)
    {
        string deviceName = Microphone.devices[device];
        if (microphoneClip == null)
        {
            // Records into a looping one-second clip: at 8000 Hz it holds 8000 samples, and the
            // write position wraps to 0 after each second.
            microphoneClip = Microphone.Start(deviceName, true, 1, MicrophoneFrequency);
            microphonePosition = 0;
        }

        int position = Microphone.GetPosition(deviceName);
        int count = position - microphonePosition;
        // Handles the wrap-around: with the last read at 7000 and the device now at 500, count is
        // 500 - 7000 + 8000 = 1500.
        if (count < 0)
            count += microphoneClip.samples;
        if (count == 0)
            return null;

        float[] data = new float[count];
        // GetData wraps to the clip start when it reads past the end, so those 1500 samples come
        // from 7000–7999 and 0–499.
        microphoneClip.GetData(data, microphonePosition);
        microphonePosition = position;
        return data;
    }

    public static void PlayMicrophoneData(float[] data, int owner)
    {
        AudioSource source;
        if (!audioSources.TryGetValue(owner, out source) || source == null)
        {
            // Replaces a missing source, or one whose GameObject has been destroyed.
            source = new GameObject("MicrophoneAudio" + owner).AddComponent<AudioSource>();
            audioSources[owner] = source;
        }

        // Each call replaces the clip and restarts playback, so a chunk that is still playing is
        // cut off by the next one.
        AudioClip clip = AudioClip.Create("Microphone" + owner, data.Length, 1, MicrophoneFrequency, false);
        clip.SetData(data, 0);
        source.clip = clip;
        source.Play();
    }

    // Tira o áudio de quem não está mais na sala
    public static void RemoveAudio(IEnumerable<int> usersIds)
    {
        // ToList copies the keys first, so entries can be removed inside the loop.
        foreach (int owner in audioSources.Keys.Except(usersIds).ToList())
        {
            if (audioSources[owner] != null)
                Object.Destroy(audioSources[owner].gameObject);
            audioSources.Remove(owner);
        }
    }
}
