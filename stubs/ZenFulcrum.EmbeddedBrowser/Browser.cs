// Stand-in for the embedded browser: each Browser is a page of one headless Debian chromium, driven
// through PuppeteerSharp. Requests to the replacement sites are answered from their folder; other
// hosts fail as unreachable. Calls finish before they return; events are raised on the frame loop.
using System.Net;
using System.Text.Json;
using PuppeteerSharp;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public interface INewWindowHandler
    {
        Browser CreateBrowser(Browser parent);
    }

    /// <summary>The asset's demo player marker.</summary>
    public class PlayerInventory : MonoBehaviour { }

    public class JSONNode
    {
        readonly JsonElement? value;
        public JSONNode(JsonElement? value) => this.value = value;

        public static explicit operator string(JSONNode node) =>
            node.value?.ValueKind == JsonValueKind.String ? node.value.Value.GetString() : node.value?.GetRawText();
    }

    public class Promise<T>
    {
        T value;
        Exception error;

        internal Promise(Func<T> work)
        {
            try
            {
                value = work();
            }
            catch (Exception e)
            {
                error = e;
            }
        }

        public T Value => error == null ? value : throw error;
        public CustomYieldInstruction ToWaitFor() => new Done();

        class Done : CustomYieldInstruction
        {
            public override bool keepWaiting => false;
        }
    }

    public class Browser : MonoBehaviour
    {
        public enum NewWindowAction
        {
            NewBrowser
        }

        static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);
        static IBrowser chromium;
        IPage page;
        readonly List<string> history = new List<string>();
        int current = -1;
        INewWindowHandler newWindowHandler;

        public event Action onNavStateChange = () => { };
        public event Action<JSONNode> onLoad = _ => { };
        public object UIHandler { get; set; }
        public bool IsLoaded { get; private set; }
        public bool CanGoBack => current > 0;
        public bool CanGoForward => current < history.Count - 1;

        public string Url
        {
            get => current < 0 ? "" : history[current];
            set
            {
                Add(value);
                Load();
            }
        }

        void Add(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current++;
        }

        public void GoBack()
        {
            current--;
            Load();
        }

        public void GoForward()
        {
            current++;
            Load();
        }

        public void SetNewWindowHandler(NewWindowAction action, INewWindowHandler handler) => newWindowHandler = handler;

        public void Resize(int width, int height) => Wait(Page().SetViewportAsync(new ViewPortOptions { Width = width, Height = height }));

        public Promise<JSONNode> EvalJS(string script, string scriptName = "scripted command") =>
            new Promise<JSONNode>(() => new JSONNode(Wait(Page().EvaluateExpressionAsync<JsonElement?>(script))));

        void Load()
        {
            var url = Url;
            try
            {
                Wait(Page().GoToAsync(url));
                IsLoaded = true;
            }
            catch (Exception)
            {
                IsLoaded = false;
            }
            Engine.Post(() => Loaded(url));
        }

        void Loaded(string url)
        {
            onNavStateChange();
            if (IsLoaded && url == Url) onLoad(new JSONNode(null));
        }

        /// <summary>The user clicks the page's link with this text; returns once the page it leads to has loaded or failed.</summary>
        public bool ClickLink(string text)
        {
            var index = Array.IndexOf(Wait(Page().EvaluateExpressionAsync<string[]>("[...document.links].map(a => a.textContent.trim())")), text);
            if (index < 0) return false;
            var navigation = page.WaitForNavigationAsync();
            Wait(page.EvaluateFunctionAsync("i => document.links[i].click()", index));
            try
            {
                Wait(navigation);
            }
            catch (Exception)
            {
                // A failed navigation ends on chromium's error page.
            }
            return true;
        }

        static T Wait<T>(Task<T> task) => task.Wait(timeout) ? task.Result : throw new TimeoutException("browser did not answer");
        static void Wait(Task task) => task.Wait(timeout);

        IPage Page()
        {
            if (page != null) return page;
            if (chromium == null)
            {
                chromium = Wait(Puppeteer.LaunchAsync(new LaunchOptions
                {
                    Headless = true,
                    ExecutablePath = "/usr/bin/chromium",
                    Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking", "--disable-component-update", "--disable-sync" }
                }));
                AppDomain.CurrentDomain.ProcessExit += (_, _) => chromium.CloseAsync().Wait(timeout);
            }
            page = Wait(chromium.NewPageAsync());
            Wait(page.SetRequestInterceptionAsync(true));
            page.Request += async (_, e) => await Answer(e.Request);
            page.Client.MessageReceived += (_, e) => OnMessage(e);
            page.Popup += (_, e) => e.PopupPage.CloseAsync();
            return page;
        }

        static async Task Answer(IRequest request)
        {
            if (!request.Url.StartsWith("http"))
            {
                await request.ContinueAsync();
                return;
            }
            var file = ReplacementSites.Find(request.Url);
            if (file == null)
            {
                await request.AbortAsync(RequestAbortErrorCode.NameNotResolved);
                return;
            }
            var found = File.Exists(file);
            await request.RespondAsync(new ResponseData
            {
                Status = found ? HttpStatusCode.OK : HttpStatusCode.NotFound,
                ContentType = ReplacementSites.ContentType(file),
                BodyData = found ? File.ReadAllBytes(file) : new byte[0]
            });
        }

        /// <summary>
        /// Follows the main frame's navigation, and hands a window the page opens to the new-window
        /// handler, whose browser loads its address. Chromium tells of both on the page's own channel,
        /// of a new window before the page's load.
        /// </summary>
        void OnMessage(MessageEventArgs e)
        {
            if (e.MessageID == "Page.frameNavigated") OnNavigated(e.MessageData.GetProperty("frame"));
            if (e.MessageID != "Page.windowOpen" || newWindowHandler == null) return;
            var url = e.MessageData.GetProperty("url").GetString();
            Engine.Post(() => newWindowHandler.CreateBrowser(this).Url = url);
        }

        /// <summary>
        /// Follows the main frame's own navigation (a link, a script) as a browser does: its address
        /// goes into the history, dropping forward entries, and the events come as they do for Load.
        /// A failed one keeps the address it could not reach. The addresses Load goes to are there already.
        /// </summary>
        void OnNavigated(JsonElement frame)
        {
            if (frame.TryGetProperty("parentId", out _)) return;
            var failed = frame.TryGetProperty("unreachableUrl", out var unreachable);
            var url = (failed ? unreachable : frame.GetProperty("url")).GetString();
            Engine.Post(() =>
            {
                if (!url.StartsWith("http") || Uri.TryCreate(Url, UriKind.Absolute, out var shown) && shown == new Uri(url)) return;
                Add(url);
                IsLoaded = !failed;
                Loaded(url);
            });
        }
    }
}
