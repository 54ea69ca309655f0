/*
 * Reads a mod's details from an ini file and installs or removes the mod in a game folder. Install
 * copies files from the mod folder in the working directory over the game's files, keeping
 * first-time .bak copies, applies the byte patch, then records this Mod in mods.dat. Uninstall
 * works from the recorded copy, whose file list and patch backups were filled during install.
 */
using System;
using System.Collections.Generic;

namespace NFSModInstaller
{
	[Serializable]
	class Mod
	{
		Patch patch;
		List<String> fileList;

		/// <summary>
		/// Not serialized, because each Mod is saved inside the collection and the collection type
		/// is not serializable.
		/// </summary>
		[NonSerialized]
		ModCollection modCollection;

		int hash;

		String name;
		String version;
		String game;
		String replacement;

		String author;
		String site;
		String email;

		public int Hash{
			get{ 
				// Computed once and cached, with zero meaning not yet computed; the field is
				// serialized, so the stored copy keeps its value.
				if (hash == 0)
					hash = (name + version + game + author + replacement).GetHashCode();
				return hash;
			}
		}

		public String Name{
			get{
				return name + " " + version;
			}
		}

		public String Replacement{
			get{
				return replacement;
			}
		}

		public String Game{
			get{
				return game;
			}
		}

		public String Author{
			get{
				return author;
			}
		}

		public String Site{
			get{
				return site;
			}
		}

		public String Email{
			get{
				return email;
			}
		}

		public Mod(Ini.IniFile config)
		{
			fileList = new List<string>();
			patch = new Patch("patch.dat");

			replacement = config.IniReadValue("mod", "replacement");
			name = config.IniReadValue("mod", "name");
			version = config.IniReadValue("mod", "version");
			game = config.IniReadValue("mod", "game");

			author = config.IniReadValue("author", "name");
			site = config.IniReadValue("author", "site");
			email = config.IniReadValue("author", "email");
		}

		public void Install(string path)
		{
			modCollection = new ModCollection(path);

			if(!modCollection.Contains(this))
			{
				try{

					CopyFiles(path);
					patch.Install(path);

					modCollection.Add(this);
					modCollection.Save();

					System.Windows.Forms.MessageBox.Show("Mod installed successfully");
				} 
				catch(Exception e)
				{
					System.Windows.Forms.MessageBox.Show("Something went wrong: " + e.Message);
				}
			}
			else
				System.Windows.Forms.MessageBox.Show("This mod is already installed");

		}

		private void CopyFiles(string path)
		{
			foreach (string modFile in System.IO.Directory.EnumerateFiles("mod", "*", System.IO.SearchOption.AllDirectories))
			{
				// Strips the leading mod folder and separator, so mod\data\car.bin becomes
				// data\car.bin, the path relative to the game folder.
				String gameFile = modFile.Substring("mod".Length + 1);
				String dest = path + "\\" + gameFile;

				// Only the first backup is kept, so a file already replaced by an earlier mod
				// never overwrites the original in .bak.
				if(System.IO.File.Exists(dest))
					if (!System.IO.File.Exists(dest + ".bak"))
						System.IO.File.Move(dest, dest + ".bak");

				this.fileList.Add(gameFile);
			}

			Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(System.IO.Path.GetFullPath("mod"), path, true);
		}

		public void Uninstall(string path)
		{
			modCollection = new ModCollection(path);
			// Looked up by hash because this instance, built from the ini file, has an empty file
			// list and no patch backups, while the stored copy has both.
			Mod installedMod = modCollection.GetByHash(this.Hash);

			if(installedMod != null)
			{
				RestoreFiles(path, installedMod);

				installedMod.patch.Uninstall(path);
				modCollection.Remove(installedMod);
				modCollection.Save();

				System.Windows.Forms.MessageBox.Show("Mod uninstalled successfully");
			}
			else
				System.Windows.Forms.MessageBox.Show("This mod is not installed and can't be uninstalled");
			
		}

		private static void RestoreFiles(string path, Mod installedMod)
		{
			foreach (string file in installedMod.fileList)
			{
				string gameFile = path + "\\" + file;

				// Only files with a .bak are restored; files the mod added, with nothing to back
				// up, stay in the game folder.
				if(System.IO.File.Exists(gameFile))
					if (System.IO.File.Exists(gameFile + ".bak"))
					{
						System.IO.File.Delete(gameFile);
						System.IO.File.Move(gameFile + ".bak", gameFile);
					}
			}
		}
	}
}
