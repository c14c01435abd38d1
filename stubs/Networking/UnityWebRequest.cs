// Stand-in for UnityEngine.Networking (UnityWebRequest, handlers) and WWWForm: real HTTP, files read from disk, WAV/MP3/PNG/JPG decoded, done on the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    Write(f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        /// <summary>Host setting: http(s) requests for any host but this machine go to this base address instead (path and
        /// query kept), so no run reaches outside; null sends them as they are. The GAME_WEB_REDIRECT variable sets it.</summary>
        public static string RedirectBase { get; set; } = Environment.GetEnvironmentVariable("GAME_WEB_REDIRECT") ?? "http://127.0.0.1:8080";

        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] body = formData?.data ?? new byte[0];
            if (body.Length > 0) request.uploadHandler = new UploadHandlerRaw(body);
            if (formData != null) foreach (var h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        /// <summary>
        /// An empty name or a null value is simply stored here, where Unity's SetRequestHeader
        /// throws an ArgumentException for either.
        /// </summary>
        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;

        /// <summary>Starts the request; the operation completes on a later frame (the next one for a file).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its instance cannot be reused.");
            operation = new UnityWebRequestAsyncOperation();
            string target = url ?? "";
            bool isHttp = target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (!isHttp)
            {
                string path = target.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(target).LocalPath : target;
                NextFrame.Post(() => FinishFile(path));
                return operation;
            }

            Uri destination = Redirect(new Uri(target));
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), destination);
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                if (type != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var h in requestHeaders.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
                message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            Task<(int code, byte[] data)> task = Task.Run(async () =>
            {
                using HttpResponseMessage response = await http.SendAsync(message, token);
                byte[] data = await response.Content.ReadAsByteArrayAsync(token);
                return ((int)response.StatusCode, data);
            });
            NextFrame.Poll(() =>
            {
                if (isDone) return true;
                if (!task.IsCompleted) return false;
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    var (code, data) = task.Result;
                    Finish(data, code >= 400 ? $"HTTP/1.1 {code} {ReasonPhrase(code)}" : null);
                }
                else Finish(null, ConnectionMessage(task.Exception?.GetBaseException(), token.IsCancellationRequested));
                return true;
            });
            return operation;
        }

        static Uri Redirect(Uri target)
        {
            if (string.IsNullOrEmpty(RedirectBase) || target.IsLoopback) return target;
            return new Uri(new Uri(RedirectBase), target.PathAndQuery);
        }

        static string ReasonPhrase(int code) => new HttpResponseMessage((HttpStatusCode)code).ReasonPhrase;

        static string ConnectionMessage(Exception e, bool timedOut)
        {
            if (timedOut) return "Request timeout";
            if (e is HttpRequestException h && h.InnerException is System.Net.Sockets.SocketException s
                && (s.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || s.SocketErrorCode == System.Net.Sockets.SocketError.TryAgain))
                return "Cannot resolve destination host";
            return "Cannot connect to destination host";
        }

        void FinishFile(string path)
        {
            if (isDone) return;
            if (!File.Exists(path)) { Finish(null, "Cannot connect to destination host"); return; }
            byte[] data;
            try { data = File.ReadAllBytes(path); }
            catch (Exception) { Finish(null, "Cannot connect to destination host"); return; }
            Finish(data, null);
        }

        void Finish(byte[] data, string failure)
        {
            if (failure != null && data == null) { result = Result.ConnectionError; error = failure; }
            else
            {
                string handlerError = downloadHandler?.Receive(data ?? new byte[0], url);
                if (failure != null) { result = Result.ProtocolError; error = failure; }
                else if (handlerError != null) { result = Result.DataProcessingError; error = handlerError; }
                else result = Result.Success;
            }
            isDone = true;
            operation.Complete();
        }

        public void Abort()
        {
            if (isDone || operation == null) return;
            cancel?.Cancel();
            result = Result.ConnectionError;
            error = "Request aborted";
            isDone = true;
            operation.Complete();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public string error { get; private set; }

        /// <summary>Takes the downloaded bytes on the main thread; returns an error text when they cannot be processed.</summary>
        internal string Receive(byte[] received, string url)
        {
            error = Process(received, url);
            return error;
        }

        protected virtual string Process(byte[] received, string url) => null;
        public virtual void Dispose() { }
    }

    /// <summary>
    /// Received bytes are not kept by this handler, unlike Unity's, which holds them for its data
    /// and text properties.
    /// </summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        internal static T Checked<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (!(www.downloadHandler is T handler)) throw new InvalidOperationException($"The request's download handler is not a {typeof(T).Name}");
            return handler;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType audioType;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.audioType = audioType; }

        /// <summary>
        /// Setting this changes nothing here: the clip is always decoded whole after the download
        /// ends, whereas Unity can make a streamed clip playable while data is still arriving.
        /// </summary>
        public bool streamAudio { get; set; }
        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www) => DownloadHandlerBuffer.Checked<DownloadHandlerAudioClip>(www).audioClip;

        protected override string Process(byte[] received, string url)
        {
            string name = Path.GetFileNameWithoutExtension(url ?? "");
            audioClip = AudioDecoder.Decode(received, audioType, name);
            return audioClip == null ? "Error: Cannot create FMOD::Sound instance for clip \"" + url + "\" (FMOD error: Unsupported file or audio format. )" : null;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        /// <summary>
        /// readable is ignored, so the texture made here is readable either way; Unity gives a
        /// texture that is not readable from the CPU when this is false.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get; private set; }

        public static Texture2D GetContent(UnityWebRequest www) => DownloadHandlerBuffer.Checked<DownloadHandlerTexture>(www).texture;

        protected override string Process(byte[] received, string url)
        {
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(received)) return "Failed to decode texture data";
            tex.name = Path.GetFileNameWithoutExtension(url ?? "");
            texture = tex;
            return null;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    /// <summary>Decodes WAV (NAudio) and MP3 (NLayer) bytes into an AudioClip with real samples.</summary>
    public static class AudioDecoder
    {
        public static AudioClip Decode(byte[] bytes, AudioType type, string name)
        {
            bool riff = bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE";
            try
            {
                if (type == AudioType.WAV || (type == AudioType.UNKNOWN && riff)) return riff ? Wav(bytes, name) : null;
                if (type == AudioType.MPEG || type == AudioType.UNKNOWN) return riff ? null : Mp3(bytes, name);
                // Every other type, OGGVORBIS among them, gives null, which Process turns into a
                // DataProcessingError, although Unity decodes Ogg Vorbis clips.
                return null;
            }
            catch (Exception) { return null; }
        }

        static AudioClip Wav(byte[] bytes, string name)
        {
            using var reader = new WaveFileReader(new MemoryStream(bytes));
            ISampleProvider provider = reader.ToSampleProvider();
            return Make(name, provider.WaveFormat.Channels, provider.WaveFormat.SampleRate, (buf, n) => provider.Read(buf, 0, n));
        }

        static AudioClip Mp3(byte[] bytes, string name)
        {
            using var mpeg = new NLayer.MpegFile(new MemoryStream(bytes));
            if (mpeg.SampleRate <= 0 || mpeg.Channels <= 0) return null;
            AudioClip clip = Make(name, mpeg.Channels, mpeg.SampleRate, (buf, n) => mpeg.ReadSamples(buf, 0, n));
            return clip.samples > 0 ? clip : null;
        }

        static AudioClip Make(string name, int channels, int rate, Func<float[], int, int> read)
        {
            var samples = new List<float>();
            var buffer = new float[rate * channels];
            for (int n; (n = read(buffer, buffer.Length)) > 0;) samples.AddRange(n == buffer.Length ? buffer : buffer.Take(n));
            int frames = samples.Count / channels;
            AudioClip clip = AudioClip.Create(name, frames, channels, rate, false);
            clip.SetData(samples.Take(frames * channels).ToArray(), 0);
            return clip;
        }
    }
}
