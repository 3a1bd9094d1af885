/*
 * Runs GET and POST requests as coroutines that report through a two-string callback: the first
 * argument carries the error and the second the response body, with the other left null. A network
 * failure becomes a serialized HttpError with a localized message, while an HTTP error status
 * passes the server's body through as the error text. Callers run the returned enumerator with
 * StartCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System;

/// <summary>
/// Serializable so JsonUtility.ToJson writes httpCode, code and message. Network failures use 0 for
/// both codes.
/// </summary>
[System.Serializable]
public class HttpError
{
    public int httpCode = 0;
    public int code = 0;
    public string message = "";
    public HttpError(int httpCode, int code, string message)
    {
        this.httpCode = httpCode;
        this.code = code;
        this.message = message;
    }
}

public class HttpManager
{
    /// <summary>
    /// Shared instance. The constructor is also public, so separate instances can exist.
    /// </summary>
    public static HttpManager instance = new HttpManager();

    public HttpManager()
    {
    }

    public IEnumerator Get(string uri, Action<string, string> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get(uri);
        yield return www.SendWebRequest();

        Debug.Log($"HttpManager Get responseCode: {uri}: {www.responseCode}");
        Debug.Log($"HttpManager Get json response: {uri}: {www.downloadHandler.text}");

        Debug.Log($"HttpManager Get responseCode: {www.responseCode}");
        Debug.Log($"HttpManager Get isNetworkError: {www.isNetworkError}");
        Debug.Log($"HttpManager Get isHttpError: {www.isHttpError}");
        if (www.isNetworkError || www.isHttpError)
        {
            if (www.isNetworkError)
            {
                callback(JsonUtility.ToJson(new HttpError(0, 0, MyI18n.instance.__(MyI18n.CANNOT_CONNECT_TO_SERVER))), null);
            }
            else
            {
                callback(www.downloadHandler.text, null);
            }
        }
        else
        {
            callback(null, www.downloadHandler.text);
        }
        www.Dispose();
    }

    public IEnumerator Post(string uri, string json, Action<string, string> callback)
    {
        UnityWebRequest www = new UnityWebRequest(uri, "POST");
        // The JSON string is sent as its UTF-8 bytes.
        byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(json);

        www.uploadHandler = new UploadHandlerRaw(jsonToSend);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        // The access token header is added only when the token is non-empty. Get never sends it.
        if (!string.IsNullOrEmpty(UserData.instance.accessToken))
        {
            www.SetRequestHeader(Constants.ACCESS_TOKEN_KEY, UserData.instance.accessToken);
        }
        Debug.Log($"HttpManager Post is sending...............: ");
        yield return www.SendWebRequest();

        Debug.Log($"HttpManager Post responseCode: {uri}: {www.responseCode}");
        Debug.Log($"HttpManager Post json response: {uri}: {www.downloadHandler.text}");

        if (www.isNetworkError || www.isHttpError)
        {
            if (www.isNetworkError)
            {
                callback(JsonUtility.ToJson(new HttpError(0, 0, MyI18n.instance.__(MyI18n.CANNOT_CONNECT_TO_SERVER))), null);
            }
            else
            {
                callback(www.downloadHandler.text, null);
            }
        }
        else
        {
            callback(null, www.downloadHandler.text);
        }
        // Disposal comes after the callback, so the body text is read while the request is still
        // alive.
        www.Dispose();
    }
}
