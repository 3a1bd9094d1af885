// Stand-in for the Unity engine's networking (UnityEngine.Networking and WWW): the requests are really
// made, through System.Net.Http, and file: URLs read the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>A coroutine that yields it goes on once it is done.</summary>
    public class AsyncOperation
    {
        internal Task task;
        public bool isDone => task.IsCompleted;
    }

    /// <summary>A coroutine that yields it goes on once it stops waiting.</summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly string url;
        readonly UnityWebRequest request;
        readonly AsyncOperation operation;
        Texture2D decoded;

        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            operation = request.SendWebRequest();
        }

        public override bool keepWaiting => !operation.isDone;
        public string error => request.error;
        // Decoded once, on the first read.
        public Texture2D texture => decoded ?? (decoded = Texture2D.FromBytes(request.downloadHandler.data));

        /// <summary>
        /// All three arguments are ignored: the clip is built from the whole body and named after
        /// the URL's file name, where Unity decodes by the audio type.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) =>
            AudioClip.Create(Path.GetFileNameWithoutExtension(url), request.downloadHandler.data);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture => Texture2D.FromBytes(data);
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string name;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            // audioType is ignored here, where Unity uses it to decode the clip.
            name = Path.GetFileNameWithoutExtension(uri);
        }

        public AudioClip audioClip => AudioClip.Create(name, data);

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly string method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public long responseCode { get; private set; }
        public string error { get; private set; }
        /// <summary>No answer: no connection, or no such local file.</summary>
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// The request starts on its own task as soon as this is called; the download handler is
        /// filled only once isDone is true.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Run() };

        public AsyncOperation Send() => SendWebRequest();

        public void Dispose()
        {
        }

        async Task Run()
        {
            try
            {
                byte[] body;
                if (url.StartsWith("file:"))
                {
                    // "file:///" + an absolute path has four slashes, which System.Uri reads as a network share.
                    body = File.ReadAllBytes("/" + Uri.UnescapeDataString(url.Substring(5)).TrimStart('/'));
                }
                else
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (var header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var response = await client.SendAsync(request))
                    {
                        responseCode = (long)response.StatusCode;
                        body = await response.Content.ReadAsByteArrayAsync();
                        if (isHttpError)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                if (downloadHandler != null)
                {
                    downloadHandler.data = body;
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
    }
}
