// Part of the stand-ins: the sites that can't be reached from here (the chart site, the status
// server), answered from a folder of small replacement pages, one folder a host, one file a path.
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class ReplacementSites
    {
        /// <summary>The sites folder beside the program, or the one REPLACEMENT_SITES names.</summary>
        public static string folder = Environment.GetEnvironmentVariable("REPLACEMENT_SITES") ?? Path.Combine(AppContext.BaseDirectory, "sites");

        /// <summary>The file for a URL: null when no folder answers its host, a missing path when the host has no such page.</summary>
        public static string Find(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !Directory.Exists(Path.Combine(folder, uri.Host))) return null;
            var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            if (path == "" || path.EndsWith("/")) path += "index.html";
            return Path.Combine(folder, uri.Host, path);
        }

        public static string ContentType(string file) => Path.GetExtension(file) switch
        {
            ".json" => "application/json",
            _ => "text/html"
        };
    }
}
