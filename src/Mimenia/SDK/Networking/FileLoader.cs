using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// A set of files downloaded from the net and kept on this device, in the folder
    /// persistentDataPath/&lt;key&gt;; the list itself is saved by the owner through Serialize.
    /// Relative file addresses are taken from the loader's url.
    /// </summary>
    public class FileLoader
    {
        public readonly List<LoadedFile> files = new List<LoadedFile>();

        private readonly string key;
        private readonly MonoBehaviour host;
        private readonly string url;

        public FileLoader(string _key, MonoBehaviour _host, string _url)
        {
            key = _key;
            host = _host;
            url = _url;
        }

        private string PathOf(string _name)
        {
            return System.IO.Path.Combine(Application.persistentDataPath, key, _name);
        }

        /// <summary>
        /// The file with the name; an empty one is added when there is none.
        /// </summary>
        public LoadedFile getFile(string _name, FileType _type)
        {
            LoadedFile file = files.Find(_file => _file.name == _name);
            if (file == null)
            {
                file = new LoadedFile { name = _name, type = _type, StoragePath = PathOf(_name) };
                files.Add(file);
            }
            return file;
        }

        /// <summary>
        /// Marks every file as still listed, or as not listed (before the list is read again).
        /// </summary>
        public void Actualize(bool _actual)
        {
            foreach (LoadedFile file in files)
            {
                file.fileActual = _actual;
            }
        }

        /// <summary>
        /// Removes the files no longer listed, with their content.
        /// </summary>
        public void DelNonActual()
        {
            for (int i = files.Count - 1; i >= 0; i--)
            {
                if (files[i].fileActual)
                    continue;
                files[i].Clear();
                files.RemoveAt(i);
            }
        }

        /// <summary>
        /// Downloads every file not loaded yet that has an address, one after another, then calls
        /// _onDone(true). A failed download leaves the file not loaded.
        /// </summary>
        public void UpdateFiles(Action<bool> _onDone)
        {
            host.StartCoroutine(DoUpdateFiles(_onDone));
        }

        private IEnumerator DoUpdateFiles(Action<bool> _onDone)
        {
            foreach (LoadedFile file in files.ToArray())
            {
                if (file.loaded || string.IsNullOrEmpty(file.url))
                    continue;
                string address = file.url.Contains("://") ? file.url : url + file.url;
                var www = new WWW(address);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                    file.SetContent(www.bytes);
                else
                    Debug.LogWarning("Download of " + address + " failed: " + www.error);
            }
            _onDone.Execute(true);
        }

        /// <summary>
        /// The list as JSON text.
        /// </summary>
        public string Serialize()
        {
            var list = new JsonArray(files.Count);
            foreach (LoadedFile file in files)
            {
                list.Add(file.ToJson());
            }
            return list.ToJson();
        }

        /// <summary>
        /// Replaces the list with the one Serialize wrote.
        /// </summary>
        public void Deserialize(string _data)
        {
            files.Clear();
            foreach (object entry in JsonArray.FromJson(_data))
            {
                var json = entry as JsonObject;
                if (json == null)
                    continue;
                LoadedFile file = LoadedFile.FromJson(json);
                file.StoragePath = PathOf(file.name);
                files.Add(file);
            }
        }
    }
}
