/*
 * Keeps the set of installed mods for one game folder in a binary mods.dat file, keyed by each
 * mod's Hash. The constructor loads the file or starts empty, Add and Remove change the set in
 * memory, and nothing reaches disk until Save rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NFSModInstaller
{
	class ModCollection
	{
		FileStream fs;
		Dictionary<int, Mod> collection;

		String name = "mods.dat";
		String path;

		public ModCollection(string path)
		{
			this.path = path;
			if(File.Exists(path + "//" + name))
			{
				fs = new FileStream(path + "//" + name, FileMode.Open);

				try
				{
					BinaryFormatter bf = new BinaryFormatter();
					collection = (Dictionary<int, Mod>)bf.Deserialize(fs);
				}
				catch(SerializationException ex)
				{
					Console.WriteLine("Failed to deserialize. Reason: " + ex.Message);
					// Rethrown after logging, so a damaged mods.dat stops the caller instead of
					// being treated as empty.
					throw;
				}
				finally
				{
					fs.Close();
				}
			}
			else
			{
				collection = new Dictionary<int, Mod>();
			}
		}

		public void Save()
		{
			BinaryFormatter bf = new BinaryFormatter();
			try
			{
				fs = new FileStream(path + "//" + name, FileMode.Create);
				bf.Serialize(fs, collection);
			}
			catch(SerializationException ex)
			{
				Console.WriteLine("Failed to serialize. Reason: " + ex.Message);
				throw;
			}

			fs.Close();
		}

		public Mod GetByHash(int hash)
		{
			if (collection.ContainsKey(hash))
				return collection[hash];

			return null;
		}

		public void Add(Mod mod)
		{
			// A duplicate hash is ignored, and the mod added first is kept.
			if (!collection.ContainsKey(mod.Hash))
				collection.Add(mod.Hash, mod);
		}

		public void Remove(Mod element)
		{
			if (collection.ContainsKey(element.Hash))
				collection.Remove(element.Hash);
		}

		public Boolean Contains(Mod element)
		{
			return collection.ContainsKey(element.Hash);
		}

	}
}
