// Stand-in for Unity's UnityEngine.TextAsset (host engine, not rebuilt): the text and bytes of a text asset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] mBytes;
        private string mText;

        internal TextAsset(string text)
        {
            mText = text;
            mBytes = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            mBytes = bytes;
        }

        public string text
        {
            get { return mText ?? (mText = AssetReader.Text(mBytes)); }
        }

        public byte[] bytes
        {
            get { return mBytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
