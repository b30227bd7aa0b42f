using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// A file kept by a FileLoader: where it comes from (url), what it is, its checksum, the link it
    /// leads to, a few values, and its content once loaded (kept on disk by the loader).
    /// </summary>
    public class LoadedFile
    {
        public string name;
        public string url;
        public string link;
        public string check;
        public FileType type;
        public bool loaded;
        /// <summary>
        /// Still listed by the server; files that are not are dropped by FileLoader.DelNonActual.
        /// </summary>
        public bool fileActual = true;

        private readonly Dictionary<FileParam, string> values = new Dictionary<FileParam, string>();
        private byte[] content;

        /// <summary>
        /// Where the content is kept.
        /// </summary>
        internal string StoragePath;

        public string asString
        {
            get
            {
                byte[] bytes = Content;
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
            set { SetContent(value == null ? null : Encoding.UTF8.GetBytes(value)); }
        }

        /// <summary>
        /// The content read as an image; null when not loaded.
        /// </summary>
        public Texture2D asTexture
        {
            get
            {
                byte[] bytes = Content;
                if (bytes == null)
                    return null;
                var texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }

        private byte[] Content
        {
            get
            {
                if (content == null && loaded && StoragePath != null && File.Exists(StoragePath))
                    content = File.ReadAllBytes(StoragePath);
                return content;
            }
        }

        internal void SetContent(byte[] _bytes)
        {
            content = _bytes;
            loaded = _bytes != null;
            if (StoragePath == null)
                return;
            if (_bytes == null)
            {
                if (File.Exists(StoragePath))
                    File.Delete(StoragePath);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(StoragePath));
            File.WriteAllBytes(StoragePath, _bytes);
        }

        /// <summary>
        /// Forgets the content (to be downloaded again).
        /// </summary>
        public void Clear()
        {
            SetContent(null);
        }

        public void SetValue(FileParam _param, string _value)
        {
            values[_param] = _value;
        }

        /// <summary>
        /// The value as a whole number; 0 when missing or not a number.
        /// </summary>
        public int GetIntValue(FileParam _param)
        {
            string value;
            int result;
            return values.TryGetValue(_param, out value) && int.TryParse(value, out result) ? result : 0;
        }

        internal JsonObject ToJson()
        {
            var valuesJson = new JsonObject();
            foreach (KeyValuePair<FileParam, string> pair in values)
            {
                valuesJson[pair.Key.ToString()] = pair.Value;
            }
            return new JsonObject
            {
                { "n", name }, { "u", url }, { "l", link }, { "c", check }, { "t", type },
                { "ld", loaded }, { "v", valuesJson },
            };
        }

        internal static LoadedFile FromJson(JsonObject _json)
        {
            var file = new LoadedFile
            {
                name = JSONHelper.Get(_json, "n", (string) null),
                url = JSONHelper.Get(_json, "u", (string) null),
                link = JSONHelper.Get(_json, "l", (string) null),
                check = JSONHelper.Get(_json, "c", (string) null),
                type = JSONHelper.Get(_json, "t", FileType.SETTINGS),
                loaded = JSONHelper.Get(_json, "ld", false),
            };
            JsonObject valuesJson = JSONHelper.Get(_json, "v", (JsonObject) null);
            if (valuesJson != null)
            {
                foreach (KeyValuePair<string, object> pair in valuesJson)
                {
                    file.values[pair.Key.Cast(FileParam.TEXT)] = pair.Value as string;
                }
            }
            return file;
        }
    }
}
