/*
 * Packs a string-to-string map into a password-protected zip with one entry per key, and unpacks
 * such zips into the shared loaded dictionary. The password is a fixed prefix, the user ID and a
 * semicolon, so saving and loading must pass the same ID. Zips go to a server as a posted form
 * file, or to PlayerPrefs as Base64. Callers poll working, doneNorm and errorText for the result.
 */
using Mimenia.SDK.Networking;
using Ionic.Zip;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class zipLoader 
	{
		/// <summary>
		/// Seconds that Load waits, counted as the sum of frame delta times, before giving up.
		/// </summary>
		const float LOADING_TIMEOUT = 10f;
		
		public bool working = false;
		public bool doneNorm = false;
		public Dictionary<string, string> loaded = new Dictionary<string, string>();
		public string errorText="";
		private static readonly string bp="ZIP_PASSWORD_PREFIX";
		
		/// <summary>
		/// Adds or overwrites entries in loaded but never clears it, so keys absent from this zip
		/// stay; it returns true whenever it finishes.
		/// </summary>
		public bool LoadZip(byte[] pData,string FBID) {
			Stream _stream = new MemoryStream();
			BinaryWriter _binWriter = new BinaryWriter(_stream);
			_binWriter.Write(pData);
			_binWriter.Flush();
			_stream.Position = 0;
			_stream.Seek(0, SeekOrigin.Begin);
			
			ZipInputStream zipInputStream = new ZipInputStream(_stream);
			zipInputStream.Password= bp+FBID+";";
			ZipEntry entry = zipInputStream.GetNextEntry();
			byte[] buffer = new byte[4096];
			while (entry!=null)
			{
				string entryFileName = entry.FileName;
				Stream stream = new MemoryStream();
				StreamUtils.Copy(zipInputStream, stream, buffer);
				stream.Position = 0;
				stream.Seek(0, SeekOrigin.Begin);
				byte[] result = new byte[stream.Length];
				stream.Read(result, 0, (int)stream.Length);
				string content=System.Text.Encoding.UTF8.GetString(result);
				// Example: entry "profile.txt" becomes key "profile", and a later entry that maps
				// to the same key overwrites it.
				loaded[entryFileName.Replace(".txt", string.Empty)]=content;

				stream.Dispose ();
				
				entry = zipInputStream.GetNextEntry();
			}
			_stream.Dispose ();
			return true;
		}
		
		/// <summary>
		/// Sets doneNorm only on success; on failure errorText gets the request error and doneNorm
		/// stays false.
		/// </summary>
		public IEnumerator save(string baseURL, string pUserID, Dictionary<string,string> pData, MessageArgs pParams)
		{
			doneNorm = false;
			byte[] bts=getZip(pUserID, pData);

			WWWForm form = ServerDataTransfer.makeRequest(ServerModeName.SAVE, pParams);
			form.AddBinaryData("file", bts);

			WWW w = new WWW(baseURL, form);

			yield return w;
			
			if (!string.IsNullOrEmpty(w.error))
				errorText=w.error;
			else
				doneNorm=true;
		}
		
		public IEnumerator Load(string pUrl, string FBID) {
			float t=0f;
			working=true;
			loaded.Clear();

			MessageArgs data=new MessageArgs();
            data.Add(StoreParamName.DATA, FBID);
            // The random rid query value makes each request URL differ between calls.
            WWW w=new WWW(pUrl+"?rid="+UnityEngine.Random.value.ToString(), ServerDataTransfer.makeRequest(ServerModeName.LOAD_STATE, data));
			while (!w.isDone && t<LOADING_TIMEOUT) {
				t+=Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			doneNorm=false;
			if (!w.isDone) {
				w.Dispose();
				errorText="timeout";
				loaded.Clear();
				working=false;
				yield break;
			}
			if (!string.IsNullOrEmpty(w.error)) {
				errorText=w.error;
				loaded.Clear();
				working=false;
			} else {
				// A "-" body is treated as a failure and clears loaded; a "+" body skips
				// unpacking, leaving doneNorm false and loaded empty.
				if (w.text=="-") { 
					errorText=w.error;
					loaded.Clear();
					working=false;
				} else {				
					if (w.text!="+"){
						doneNorm=LoadZip(w.bytes, FBID);
					}
					working=false;
				}
			}
		}

		/// <summary>
		/// Writes each pair as an entry named by its key, with null values stored as empty text,
		/// then adds a dummy "_fix" entry.
		/// </summary>
		public byte[] getZip(string fbID, Dictionary<string, string> pData)
		{
			MemoryStream ms = new MemoryStream ();
			ZipOutputStream zip = new ZipOutputStream (ms);
			zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
			zip.EnableZip64 = Zip64Option.Never;
			zip.Password=bp+fbID+";";
			
			foreach (var kvp in pData)
			{
				zip.PutNextEntry (kvp.Key);
				MemoryStream tmp = new MemoryStream ();
				var tmpbyts = Encoding.UTF8.GetBytes (kvp.Value ?? String.Empty);
				tmp.Write (tmpbyts, 0, tmpbyts.Length);
				tmp.Position=0;
				StreamUtils.Copy (tmp, zip, new byte[4096]);
				tmp.Close ();
			}

			zip.PutNextEntry ("_fix");
			MemoryStream ms2 = new MemoryStream ();
			byte[] tmp2 = Encoding.UTF8.GetBytes ("fix");
			ms2.Write (tmp2, 0, tmp2.Length);
			ms2.Position=0;
			StreamUtils.Copy (ms2, zip, new byte[4096]);
			ms2.Close ();

			// The bytes are read before Close, as saves always were: the dummy last entry "_fix" and the directory stay out.
			ms.Position = 0;
			var binReader= new BinaryReader(ms);
			var result=binReader.ReadBytes((int)ms.Length);
			zip.Close ();
			ms.Close ();
			return result;
		}

		/// <summary>
		/// Stores the zip under _key as Base64 text, which loadFromPref reads back with the same
		/// fbID.
		/// </summary>
		public void saveToPref(string fbID, Dictionary<string,string> pData, string _key="data")
		{
			var bytes = getZip (fbID, pData);
			PlayerPrefs.SetString (_key, Convert.ToBase64String(bytes));
		}

		/// <summary>
		/// Returns the shared loaded dictionary itself; when the key exists, earlier entries are
		/// not cleared first.
		/// </summary>
		public Dictionary<string,string> loadFromPref(string fbID, string _key="data")
		{
			if (PlayerPrefs.HasKey (_key)) {
				string str = PlayerPrefs.GetString (_key);
				byte[] bytes;
				// Falls back to Exyll's decoder when the standard Base64 parse throws.
				try {
					bytes=Convert.FromBase64String (str);
				} catch {
					bytes = Exyll.Base64Encoder.FromBase64String (str);
				}

				doneNorm = LoadZip (bytes, fbID);
				working = false;
			} else {
				loaded.Clear();
				doneNorm=false;
				working=false;
			}

			return loaded;
		}
	}
