// Part of the Unity engine stand-in: WWW, WWWForm and AssetBundle. A WWW does a real HTTP request on
// a background task; coroutines poll isDone. Response header names are upper case, as Unity gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false });
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        AssetBundle bundle;

        public string url { get; }
        public bool isDone => done;
        public float progress => done ? 1f : 0f;
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public Texture2D texture => (Texture2D)Resources.Blank(typeof(Texture2D), url);
        public AssetBundle assetBundle => done && error == null ? bundle ??= new AssetBundle(url, bytes) : null;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, null) { }
        // With post data it is a form POST (application/x-www-form-urlencoded unless a header says otherwise).
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                { request.Content.Headers.Remove("Content-Type"); request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Task.Run(() => Fetch(request));
        }

        void Fetch(HttpRequestMessage request)
        {
            try
            {
                using HttpResponseMessage r = http.Send(request, cancel.Token);
                var heads = new Dictionary<string, string> { ["STATUS"] = $"HTTP/{r.Version} {(int)r.StatusCode} {r.ReasonPhrase}" };
                foreach (var h in r.Headers.Concat(r.Content.Headers)) heads[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                bytes = r.Content.ReadAsByteArrayAsync(cancel.Token).GetAwaiter().GetResult();
                responseHeaders = heads;
                if ((int)r.StatusCode >= 400) error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
            done = true;
        }

        // Unity's disk cache of bundles by version is not kept: each call downloads.
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public void Dispose() => cancel.Cancel();
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }

    // The assets of a downloaded bundle are missing assets: Load gives what Resources.Load gives. The
    // stand-in's bundle file is JSON naming, for each asset, the child paths its missing model holds
    // (the bones and meshes the scripts look for, as "rhand_dummy" or "hair:SkinnedMeshRenderer", a
    // child with an engine component); a prefab loaded from it carries them.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, string[]> children;

        public AssetBundle() { }
        internal AssetBundle(string url, byte[] bytes)
        {
            name = url;
            try { children = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(bytes); } catch (System.Text.Json.JsonException) { }
        }

        public Object Load(string name, Type type)
        {
            Object asset = Resources.Load(name, type);
            if (asset is GameObject go && children != null && children.TryGetValue(name, out string[] paths))
                foreach (string path in paths)
                {
                    // "~clip length [time function parameter]...": a clip of the asset's Animation, with its events.
                    if (path.StartsWith("~"))
                    {
                        AnimationClip clip = AnimationClip.Parse(path.Substring(1));
                        go.GetComponent<Animation>().AddClip(clip, clip.name);
                        continue;
                    }
                    string[] part = path.Split(':');
                    Transform child = go.transform.Find(part[0]);
                    if (part.Length > 1 && child.GetComponent(part[1]) == null) child.gameObject.AddComponent(Type.GetType("UnityEngine." + part[1]));
                }
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
}
