/*
 * Downloads files, images and audio with Unity coroutines and caches them in
 * Application.persistentDataPath under the last segment of the URL path. The "OrGet...IfExist"
 * methods check that cache path with IsExists and then either load the local copy or start a
 * download coroutine. Those coroutines run on the MonoBehaviour the caller passes in. Results come
 * back through callbacks, except from the synchronous LoadSprite(string). DownloadFiles runs many
 * downloads at once and reports one combined outcome, and CheckIsFileUpdatedOnServer compares a
 * local file's write time with a timestamp taken from a metadata dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using MyUtils;
using UnityEngine;
using UnityEngine.Networking;

public class FileHelper
{
    private Action<bool, string> callback;

    public FileHelper()
    {
    }

    private string GetFileNameFromPath(string url)
    {
        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
            uri = new Uri(url);
        }
        return Path.GetFileName(uri.LocalPath);
    }

    /// <summary>
    /// Saves the response body under persistentDataPath by file name. On a network or HTTP error,
    /// callback gets false and the error text. If the write throws, callback gets false and the
    /// exception's message.
    /// </summary>
    IEnumerator Download(string url, Action<bool, string> callback)
    {
        Debug.Log("Downloading file: " + url);
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            // Control returns here only after the request has finished, so the error flags below
            // are final.
            yield return www.Send();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log($"Download file error: {www.error}");
                if (callback != null)
                {
                    callback(false, www.error);
                }

            }
            else
            {
                // Only the file name is kept, so File.WriteAllBytes replaces any earlier file of
                // that name.
                var path = Application.persistentDataPath + "/" + GetFileNameFromPath(url);
                Debug.Log($"Download file success: {path}");
                try
                {
                    File.WriteAllBytes(path, www.downloadHandler.data);
                    if (callback != null)
                    {
                        callback(true, "Download file success");
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Save file error: " + e.Message);
                    if (callback != null)
                    {
                        callback(false, e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the legacy WWW API. The sprite pivot here is Vector2.zero (bottom-left), while
    /// LoadSprite uses the center, so a freshly downloaded sprite and one later read from cache
    /// differ in pivot.
    /// </summary>
    IEnumerator DownLoadImageAndSaveIEnumerator(string imageUrl, Action<Sprite> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(imageUrl);
        Debug.Log("LoadImage : " + imageUrl);
        WWW www = new WWW(imageUrl);
        yield return www;
        Debug.Log($"LoadImage www.texture: {www.texture}");
        Debug.Log("LoadImage www.error: " + www.error);
        if (www.texture != null && string.IsNullOrEmpty(www.error))
        {
            Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), Vector2.zero);
            // The texture is re-encoded as PNG, so the saved bytes are PNG whatever format the
            // server sent, yet the file keeps the URL's name and extension.
            SaveTextureToPNGOnDisk(sprite.texture, savePath);
            if (OnDone != null)
            {
                OnDone(sprite);
            }
        }
        else
        {
            // On failure nothing is written to disk and OnDone receives null.
            OnDone(null);
        }
    }

    /// <summary>
    /// Same flow as the sprite version but with UnityWebRequestTexture, handing back the texture
    /// itself.
    /// </summary>
    IEnumerator DownLoadImageAndSaveReturnTextureIEnumerator(string imageUrl, Action<Texture> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(imageUrl);
        Debug.Log("LoadImage : " + imageUrl);
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return www.SendWebRequest();
        Texture2D texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
        Debug.Log($"LoadImage texture: {texture}");
        Debug.Log("LoadImage www.error: " + www.error);
        if (texture != null && string.IsNullOrEmpty(www.error))
        {
            SaveTextureToPNGOnDisk(texture, savePath);
            if (OnDone != null)
            {
                OnDone(texture);
            }
        }
        else
        {
            OnDone(null);
        }
        // Disposal happens after OnDone returns, so the callback still runs while the request is
        // alive.
        www.Dispose();
    }

    /// <summary>
    /// The response is decoded as OGG Vorbis. Unlike images, the raw bytes are written unchanged.
    /// </summary>
    IEnumerator DownLoadAudioClipAndSaveReturnAudioClipIEnumerator(string soundUrl, Action<AudioClip> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(soundUrl);
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(soundUrl, AudioType.OGGVORBIS);
        yield return www.SendWebRequest();
        AudioClip audioClip = ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        if (audioClip != null && string.IsNullOrEmpty(www.error))
        {
            File.WriteAllBytes(savePath, www.downloadHandler.data);
            if (OnDone != null)
            {
                OnDone(audioClip);
            }
        }
        else
        {
            OnDone(null);
        }
        www.Dispose();
    }

    /// <summary>
    /// On a cache hit OnDone runs synchronously before this method returns. On a miss it runs later
    /// from the coroutine, so callers must handle both timings.
    /// </summary>
    public void DownLoadImageAndSaveOrGetIfExist(MonoBehaviour monoBehaviour, string imageUrl, Action<Sprite> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(imageUrl);
        if (IsExists(savePath))
        {
            Sprite sprite = LoadSprite(savePath);
            OnDone(sprite);
        }
        else
        {
            monoBehaviour.StartCoroutine(DownLoadImageAndSaveIEnumerator(imageUrl, OnDone));
        }
    }

    /// <summary>
    /// Both paths are asynchronous: a cache hit goes through LoadTextureAsyn and then GetTexture.
    /// </summary>
    public void DownLoadImageAndSaveOrGetTextureIfExist(MonoBehaviour monoBehaviour, string imageUrl, Action<Texture> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(imageUrl);
        if (IsExists(savePath))
        {
            LoadTextureAsyn(monoBehaviour, savePath, OnDone);
        }
        else
        {
            monoBehaviour.StartCoroutine(DownLoadImageAndSaveReturnTextureIEnumerator(imageUrl, OnDone));
        }
    }

    /// <summary>
    /// A cache hit is read back through LoadAudio, which also expects OGG Vorbis.
    /// </summary>
    public void DownLoadAudioClipAndSaveOrGetAudioClipIfExist(MonoBehaviour monoBehaviour, string soundUrl, Action<AudioClip> OnDone)
    {
        var savePath = Application.persistentDataPath + "/" + GetFileNameFromPath(soundUrl);
        if (IsExists(savePath))
        {
            LoadAudio(monoBehaviour, savePath, OnDone);
        }
        else
        {
            monoBehaviour.StartCoroutine(DownLoadAudioClipAndSaveReturnAudioClipIEnumerator(soundUrl, OnDone));
        }
    }

    /// <summary>
    /// The log size uses integer division, e.g. 1500 bytes logs as "1Kb".
    /// </summary>
    public void SaveTextureToPNGOnDisk(Texture2D texture, string fullPath)
    {
        byte[] bytes = texture.EncodeToPNG();
        File.WriteAllBytes(fullPath, bytes);
        Debug.Log(bytes.Length / 1024 + "Kb was saved as: " + fullPath);
    }

    private void DownloadFile(string url, MonoBehaviour monoBehaviour, Action<bool, string> callback)
    {
        monoBehaviour.StartCoroutine(Download(url, callback));
    }

    /// <summary>
    /// All downloads start at once. The counters and isCalledback are captured by every per-URL
    /// lambda. The coroutines run on Unity's main thread, so these counters are updated one
    /// callback at a time.
    /// </summary>
    public void DownloadFiles(List<string> urls, MonoBehaviour monoBehaviour, Action<bool, string> callback)
    {
        int callbackNumber = 0;
        int downloadedSuccess = 0;
        // Guards the outer callback so it fires at most once across all the per-URL results.
        bool isCalledback = false;
        List<IEnumerator> downloadIEnumerators = new List<IEnumerator>();
        // Trường hợp đặc biệt urls là null hoặc không có gì thì cũng xem là thành công
        if (urls == null || urls.Count == 0)
        {
            if (callback != null && !isCalledback)
            {
                callback(true, string.Empty);
                isCalledback = true;
            }
            return;
        }
        foreach (var url in urls)
        {
            var downloadIEnumerator = Download(url, (isSuccess, message) =>
            {
                callbackNumber += 1;
                if (isSuccess)
                {
                    downloadedSuccess += 1;
                }
                else
                {
                    // The first failure stops every coroutine started so far and reports false.
                    // Stopped downloads never report, so callbackNumber may never reach
                    // urls.Count, which is harmless because the result was already sent.
                    foreach (var ie in downloadIEnumerators)
                    {
                        monoBehaviour.StopCoroutine(ie);
                    }

                    if (callback != null && !isCalledback)
                    {
                        callback(false, string.Empty);
                        isCalledback = true;
                    }
                }

                // Runs when every URL has reported, e.g. 3 URLs with 3 successes gives
                // callbackNumber 3 and downloadedSuccess 3, so true is reported.
                if (callbackNumber == urls.Count)
                {
                    if (downloadedSuccess == urls.Count)
                    {
                        if (callback != null && !isCalledback)
                        {
                            callback(true, string.Empty);
                            isCalledback = true;
                        }
                    }
                    else
                    {
                        if (callback != null && !isCalledback)
                        {
                            callback(false, string.Empty);
                            isCalledback = true;
                        }
                    }
                }
            });
            downloadIEnumerators.Add(downloadIEnumerator);
            monoBehaviour.StartCoroutine(downloadIEnumerator);
        }
    }

    /// <summary>
    /// Returns null for a null or empty path or a missing file.
    /// </summary>
    public Sprite LoadSprite(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        if (File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            // The 1x1 size is a placeholder: LoadImage resizes the texture to the decoded image's
            // dimensions.
            Texture2D loadTexture = new Texture2D(1, 1);
            loadTexture.LoadImage(bytes);
            return Sprite.Create(loadTexture, new Rect(0f, 0f, loadTexture.width, loadTexture.height), new Vector2(0.5f, 0.5f));
        }

        return null;
    }

    public void LoadAudio(MonoBehaviour monoBehaviour, string path, Action<AudioClip> callback)
    {
        monoBehaviour.StartCoroutine(LoadAudioEnumerator(path, callback));
    }

    IEnumerator LoadAudioEnumerator(string path, Action<AudioClip> callback)
    {
        Debug.Log("Load Audio: " + path);
        if (File.Exists(path))
        {
            UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + path, AudioType.OGGVORBIS);
            yield return www.SendWebRequest();
            AudioClip audioClip = DownloadHandlerAudioClip.GetContent(www);
            callback(audioClip);
            www.Dispose();
        }
        else
        {
            callback(null);
        }
    }

    /// <summary>
    /// The WWW request starts as soon as it is constructed, before the coroutine waits on it. A
    /// missing file calls the callback synchronously with null.
    /// </summary>
    public void LoadAudioAsynStream(MonoBehaviour monoBehaviour, string path, Action<AudioClip> callback)
    {
        if (File.Exists(path))
        {
            WWW www = new WWW("file:///" + path);
            monoBehaviour.StartCoroutine(LoadAudioAsynEnumerator(www, callback));
        }
        else
        {
            callback(null);
        }
    }

    IEnumerator LoadAudioAsynEnumerator(WWW www, Action<AudioClip> callback)
    {
        yield return www;
        if (www.error == null)
        {
            // Arguments are threeD false and stream true, so the clip is streamed rather than
            // decoded fully up front.
            AudioClip audioClip = www.GetAudioClip(false, true, AudioType.OGGVORBIS);
            callback(audioClip);
        }
        else
        {
            Debug.Log("LoadAudioAsynEnumerator error: " + www.error);
            callback(null);
        }
    }

    public void LoadSpriteAsyn(MonoBehaviour monoBehaviour, string path, Action<Sprite> callback)
    {
        // The two-argument call resolves to the coroutine overload of LoadSprite, not the
        // synchronous one.
        monoBehaviour.StartCoroutine(LoadSprite(path, callback));
    }

    public void LoadTextureAsyn(MonoBehaviour monoBehaviour, string path, Action<Texture> callback)
    {
        monoBehaviour.StartCoroutine(GetTexture(path, callback));
    }

    IEnumerator LoadSprite(string path, Action<Sprite> callback)
    {
        Uri uri = new Uri(path);
        string pathToFile = uri.AbsoluteUri;
        Debug.Log("pathToFile : " + pathToFile);
        WWW www = new WWW(pathToFile);
        yield return www;
        Texture2D texture = www.texture;
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        callback(sprite);
    }

    /// <summary>
    /// Same path-to-URI conversion as the coroutine LoadSprite, but hands back the texture without
    /// building a sprite.
    /// </summary>
    IEnumerator LoadTexture(string path, Action<Texture> callback)
    {
        Uri uri = new Uri(path);
        string pathToFile = uri.AbsoluteUri;
        Debug.Log("LoadTexture pathToFile : " + pathToFile);
        WWW www = new WWW(pathToFile);
        yield return www;
        Texture2D texture = www.texture;
        callback(texture);
    }

    /// <summary>
    /// Called by LoadTextureAsyn. On a network or HTTP error the callback receives null, and the
    /// request is disposed after the callback in both branches.
    /// </summary>
    IEnumerator GetTexture(string path, Action<Texture> callback)
    {
        Uri uri = new Uri(path);
        string pathToFile = uri.AbsoluteUri;
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(pathToFile);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callback(null);
        }
        else
        {
            Texture texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            callback(texture);
        }
        www.Dispose();
    }

    /// <summary>
    /// Any exception from the check is logged and reported as false.
    /// </summary>
    public static bool IsExists(string path)
    {
        var isExists = false;
        try
        {
            isExists = File.Exists(path);
            Debug.Log("File exists: " + isExists + " - " + path);
        }
        catch (Exception e)
        {
            Debug.Log("File not exists: " + e.Message);
        }
        return isExists;
    }

    /// <summary>
    /// Returns true only when the server timestamp is strictly newer than the local write time.
    /// Both are compared as the doubles shown, local one via Utils.GetMilliseconds on the UTC write
    /// time.
    /// </summary>
    public static bool CheckIsFileUpdatedOnServer(string filePathOnLocal, string fileName, Dictionary<string, FileMetaData> filesMetaData)
    {
        bool isFileUpdatedOnServer = false;
        DateTime lastWriteTime = File.GetLastWriteTime(filePathOnLocal).ToUniversalTime();
        double lastWriteTimeMiliseconds = Utils.GetMilliseconds(lastWriteTime);
        // Defaults to the local value, so missing metadata or a missing key gives equal values and
        // a false result, e.g. local 1000 and server 1500 gives true, but 1000 and 1000 gives
        // false.
        double lastWriteTimeMillisecondsOnServer = lastWriteTimeMiliseconds;
        if(filesMetaData != null && filesMetaData.ContainsKey(fileName))
        {
            lastWriteTimeMillisecondsOnServer = filesMetaData[fileName].lastModified;
        }

        Debug.Log("CHECK IF FILE UPDATED ON SERVER: " + filePathOnLocal);
        Debug.Log("lastWriteTimeMiliseconds on device: " + lastWriteTimeMiliseconds);
        Debug.Log("lastWriteTimeMiliseconds on server: " + lastWriteTimeMillisecondsOnServer);
        if (lastWriteTimeMillisecondsOnServer > lastWriteTimeMiliseconds)
        {
            Debug.Log("this file UPDATED on server: " + filePathOnLocal);
            isFileUpdatedOnServer = true;
        }

        return isFileUpdatedOnServer;
    }

}
