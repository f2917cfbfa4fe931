// Stand-in for UnityEngine.TextAsset: the text (or bytes) of a text file asset, built by the host with new TextAsset(string).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string mText = "";
        private byte[] mBytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            mText = text ?? "";
        }

        // Host side: an asset holding raw bytes (its text is their UTF-8 reading).
        internal TextAsset(byte[] bytes)
        {
            mBytes = bytes ?? new byte[0];
            mText = Encoding.UTF8.GetString(mBytes);
        }

        public string text
        {
            get { return mText; }
        }

        public byte[] bytes
        {
            get { return mBytes != null ? (byte[])mBytes.Clone() : Encoding.UTF8.GetBytes(mText); }
        }

        public long dataSize
        {
            get { return mBytes != null ? mBytes.Length : Encoding.UTF8.GetByteCount(mText); }
        }

        public override string ToString()
        {
            return mText;
        }
    }
}
