/*
 * Saves screenshots into a per-room folder under the persistent data path and loads them back as
 * sprites. Loading runs as a coroutine hosted on ServerManager's instance, because this class is
 * not a component and cannot start coroutines itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ScreenshotManager
{
    public static void TakeScreenshot(string roomName, string screenshotNameWithoutExtension)
    {
        string directory = Application.persistentDataPath;

        string path = Path.Combine(directory, "Screenshots/" + roomName);

        // if there is no room screenshot folder, create it
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        // take screenshot
        Application.CaptureScreenshot("Screenshots/" + roomName + "/" + screenshotNameWithoutExtension + ".png");
    }

    public static void GetScreenshots(string roomName, System.Action<List<Sprite>> callback)
    {
        string directory = Application.persistentDataPath;

        string pathRoom = Path.Combine(directory, "Screenshots/" + roomName);
        ServerManager.Instance.StartCoroutine(LoadScreenshots(pathRoom, callback));
    }

    /// <summary>
    /// Loads every file in the room folder one at a time, waiting for each, and calls back once
    /// with the sprites in the order GetFiles returns them. A missing folder yields an empty list
    /// rather than null.
    /// </summary>
    static IEnumerator LoadScreenshots(string pathRoom, System.Action<List<Sprite>> callback)
    {
        DirectoryInfo info = new DirectoryInfo(pathRoom);

        if (info.Exists)
        {
            FileInfo[] fileInfo = info.GetFiles();
            List<Sprite> screenshots = new List<Sprite>();

            foreach (FileInfo file in fileInfo)
            {
                string path = "file://" + file.FullName;
                WWW www = new WWW(path);

                yield return www;

                // Each sprite covers the whole loaded texture, with its pivot at the bottom-left
                // corner.
                Sprite newSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), Vector2.zero);
                www.Dispose();

                screenshots.Add(newSprite);
            }

            callback(screenshots);
        }
        else
            callback(new List<Sprite>());
    }
}
