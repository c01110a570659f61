// Stand-in for UnityEngine.Networking's UnityWebRequest: a GET answered from the replacement sites;
// any other host fails as unreachable.
using ZenFulcrum.EmbeddedBrowser;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        public bool isHttpError { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var file = ReplacementSites.Find(url);
            if (file == null)
            {
                isNetworkError = true;
                error = "Cannot resolve destination host";
            }
            else if (!File.Exists(file))
            {
                isHttpError = true;
                error = "HTTP/1.1 404 Not Found";
            }
            else downloadHandler.text = File.ReadAllText(file);
            // The request finishes inside this call and the returned operation is already done; in
            // Unity the operation completes on later frames.
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        /// <summary>Holds nothing to release: the answer is read whole in SendWebRequest.</summary>
        public void Dispose() { }
    }
}
