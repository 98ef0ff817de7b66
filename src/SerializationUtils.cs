/*
 * Saves and loads objects as plain Newtonsoft JSON text files; Deflate and Inflate serialize and
 * deserialize rather than compress. Saved files are found by their .bw extension.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelreNix.Core
{
	public class SerializationUtils
	{
		/// <summary>
		/// Because this is an iterator, the missing-folder exception is thrown only when
		/// enumeration starts. The extension match is case-sensitive, so .BW files are ignored.
		/// </summary>
		public static IEnumerable<string> GetSavedObjects(string folderName)
		{
			var dir = new DirectoryInfo(folderName);

			if (!dir.Exists)
				throw new Exception("No such folder " + folderName);

			foreach (var f in dir.GetFiles())
			{
				if (f.Extension.Equals(".bw"))
				{
					yield return f.FullName;
				}
			}
		}

		public static void SaveToDisk(object obj, string filename)
		{
			// FileMode.Create truncates an existing file.
			using (var outputfile = new FileStream(filename, FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(outputfile))
				{
					streamWriter.Write(Deflate(obj));
				}
			}
		}

		public static T LoadFromDisk<T>(string filename)
		{
			using (var file = new FileStream(filename, FileMode.Open))
			{
				using (var streamReader = new StreamReader(file))
				{
					String serialized = streamReader.ReadToEnd();
					return Inflate<T>(serialized);
				}
			}
		}

		public static T Inflate<T>(string data)
		{
			// On failure the whole input is logged, then the original exception is rethrown
			// unchanged.
			try
			{
				return JsonConvert.DeserializeObject<T>(data);
			}
			catch (Exception)
			{
				Log.LogInfo("Error deserializing " + data);
				throw;
			}
		}

		public static string Deflate(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}
	}
}
