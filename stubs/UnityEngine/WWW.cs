// Stand-in for Unity's UnityEngine.WWW (host engine, not rebuilt): reads a file:// or http:// URL at once
// (http synchronously through System.Net.Http); done from the next frame on, as a download takes a frame at least.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public class WWW : IDisposable, IYieldWait
    {
        private static readonly HttpClient sClient = new HttpClient();
        private readonly string mUrl;
        private readonly string mKey;
        private byte[] mBytes;
        private string mError;
        private AssetBundle mBundle;
        private bool mBundleRead;
        private readonly int mFrame = Time.frameCount;

        public WWW(string url)
        {
            mUrl = url;
            mKey = url;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    mKey = Path.GetFullPath(Uri.UnescapeDataString(url.Substring(7)));
                    if (File.Exists(mKey))
                    {
                        mBytes = File.ReadAllBytes(mKey);
                    }
                    else
                    {
                        mError = "Couldn't open file " + mKey;
                    }
                }
                else
                {
                    using (HttpResponseMessage r = sClient.Send(new HttpRequestMessage(HttpMethod.Get, url)))
                    {
                        if (r.IsSuccessStatusCode)
                        {
                            MemoryStream m = new MemoryStream();
                            r.Content.ReadAsStream().CopyTo(m);
                            mBytes = m.ToArray();
                        }
                        else
                        {
                            mError = (int)r.StatusCode + " " + r.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mError = e.Message;
            }
        }

        public bool isDone
        {
            get { return Time.frameCount > mFrame; }
        }

        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        bool IYieldWait.IsWaitDone
        {
            get { return isDone; }
        }

        public string error
        {
            get { return mError; }
        }

        public byte[] bytes
        {
            get { return mBytes ?? new byte[0]; }
        }

        public string text
        {
            get { return AssetReader.Text(bytes); }
        }

        /// <summary>
        /// Only stored here, whereas Unity uses it to prioritise background work.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

        // Parsed once; null (and an error) when the data is not a bundle or the same bundle file is loaded.
        public AssetBundle assetBundle
        {
            get
            {
                if (!mBundleRead && mBytes != null)
                {
                    mBundleRead = true;
                    try
                    {
                        mBundle = AssetBundle.FromData(mKey, mBytes);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("The AssetBundle '" + mUrl + "' can't be loaded: " + e.Message);
                    }
                }
                return mBundle;
            }
        }

        public void Dispose()
        {
            mBytes = null;
            mBundle = null;
        }
    }
}
