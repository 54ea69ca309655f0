/*
 * Holds byte-level edits to game files, read from patch.dat in the working directory, and records
 * the bytes it overwrites. The outer key is a file path appended to the game folder as is, and the
 * inner key is a byte offset. Install saves the old bytes at each offset into backupPatch before
 * writing. Since Patch is serialized with its Mod, Uninstall on the stored copy writes those saved
 * bytes back.
 */
using System.Collections.Generic;
using System;

namespace NFSModInstaller
{
	[Serializable]
	public class Patch
	{
		public Dictionary< string, Dictionary<uint, byte[]> > patch = new Dictionary<string, Dictionary<uint, byte[]> >();
		public Dictionary< string, Dictionary<uint, byte[]> > backupPatch = new Dictionary<string, Dictionary<uint, byte[]> >();

		public Patch(string patchName)
		{
			if (System.IO.File.Exists(patchName))
			{
				System.IO.FileStream fs = new System.IO.FileStream(patchName, System.IO.FileMode.Open);

				try
				{
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					bf.Binder = new PatchBinder();
					// A bad or disallowed patch.dat is reported and leaves the patch empty, so
					// Install then changes nothing.
					patch = (Dictionary<string, Dictionary<uint, byte[]>>)bf.Deserialize(fs);
				}
				catch(System.Runtime.Serialization.SerializationException ex)
				{
					System.Windows.Forms.MessageBox.Show("Failed to deserialize. Reason: " + ex.Message);
				}
				finally
				{
					fs.Close();
				}
			}
		}
			
		public void Install(string gameFolder)
		{
			// Cleared first so that a repeated install does not add duplicate keys and fail.
			backupPatch.Clear();
			foreach (KeyValuePair<string, Dictionary<uint, byte[]>> pair in patch) 
			{
				System.IO.FileStream fs = new System.IO.FileStream(gameFolder + pair.Key, System.IO.FileMode.Open);

				backupPatch.Add(pair.Key, new Dictionary<uint, byte[]>());
				foreach (KeyValuePair<uint, byte[]> data in patch[pair.Key])
				{
					// Read before write: for an entry at offset 512 with 4 bytes, the 4 bytes at
					// 512 are saved and then replaced.
					backupPatch[pair.Key].Add(data.Key, ReadValue(fs, data.Value, (int)data.Key));
					WriteValue(fs, data.Value, (int)data.Key);
				}

				fs.Close();
			}
		}

		public void Uninstall(string gameFolder)
		{
			foreach (KeyValuePair<string, Dictionary<uint, byte[]>> pair in backupPatch)
			{
				System.IO.FileStream fs = new System.IO.FileStream(gameFolder + pair.Key, System.IO.FileMode.Open);

				foreach (KeyValuePair<uint, byte[]> data in backupPatch[pair.Key])
					WriteValue(fs, data.Value, (int)data.Key);
				
				fs.Close();
			}
		}

		private void WriteValue(System.IO.FileStream fs, byte[] value, int offset)
		{
			fs.Seek(offset, System.IO.SeekOrigin.Begin);
			fs.Write(value, 0, value.Length);
		}

		private byte[] ReadValue(System.IO.FileStream fs, byte[] value, int offset)
		{
			byte[] oldValue = new byte[value.Length];
			fs.Seek(offset, System.IO.SeekOrigin.Begin);
			fs.Read(oldValue, 0, value.Length);
			return oldValue;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return patch.GetEnumerator();
		}
	}

	// Lets patch.dat, which comes with the mod, hold only the types that a patch is made of.
	class PatchBinder : System.Runtime.Serialization.SerializationBinder
	{
		/// <summary>
		/// The comparer types are listed because a serialized dictionary also carries its key
		/// comparer.
		/// </summary>
		static Type[] allowed = { typeof(Dictionary<string, Dictionary<uint, byte[]>>), typeof(Dictionary<uint, byte[]>),
			typeof(KeyValuePair<string, Dictionary<uint, byte[]>>), typeof(KeyValuePair<uint, byte[]>),
			EqualityComparer<string>.Default.GetType(), EqualityComparer<uint>.Default.GetType() };

		public override Type BindToType(String assemblyName, String typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			// A name that does not resolve gives null, which is not in the list, so it is rejected
			// too.
			if (Array.IndexOf(allowed, type) < 0)
				throw new System.Runtime.Serialization.SerializationException("patch.dat may not hold " + typeName);
			return type;
		}
	}
}
