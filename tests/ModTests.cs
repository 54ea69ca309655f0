/*
 * xUnit tests drive Mod against a throwaway layout under the temp folder. It holds a mod folder
 * with config.ini, the mod's files and a serialized patch, and a game folder with the files they
 * replace. The tests check the details read from config. They check that Install copies files,
 * keeps backups, patches bytes and records the mod. They also check that Uninstall undoes all of
 * it, including when either action is repeated in one run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace NFSModInstaller.Tests
{
	// Each test runs in a mod folder of its own, as the program does, with a game folder beside it.
	public class ModTests
	{
		String game;
		byte[] original = { 0, 1, 2, 3, 4, 5 };

		public ModTests()
		{
			String root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			game = Path.Combine(root, "game");
			// The mod's files sit in a "mod" subfolder of the working directory, and each keeps
			// its relative path in the game folder: mod/data/wheel.txt lands at
			// game/data/wheel.txt.
			Directory.CreateDirectory(Path.Combine(root, "mod", "mod", "data"));
			Directory.CreateDirectory(game);
			// Mod opens config.ini and patch.dat by relative path, so they resolve against this
			// directory.
			Environment.CurrentDirectory = Path.Combine(root, "mod");

			File.WriteAllText("config.ini", "[mod]\nname=Blue\nversion=1.0\ngame=Racer\nreplacement=Red\n[author]\nname=Jane\nsite=example.org\nemail=jane@example.org\n");
			File.WriteAllText("mod/car.txt", "blue");
			File.WriteAllText("mod/data/wheel.txt", "wheel");
			File.WriteAllText(Path.Combine(game, "car.txt"), "red");
			File.WriteAllBytes(Path.Combine(game, "game.bin"), original);
			WritePatch("\\game.bin");
		}

		void WritePatch(String file)
		{
			// The patch maps a file path in the game folder to byte offsets, each with the bytes
			// to write there.
			Dictionary<String, Dictionary<uint, byte[]>> patch = new Dictionary<String, Dictionary<uint, byte[]>>();
			// Writing 0xAA,0xBB at offset 2 turns 0,1,2,3,4,5 into 0,1,0xAA,0xBB,4,5, as
			// AssertInstalled expects.
			patch[file] = new Dictionary<uint, byte[]> { { 2, new byte[] { 0xAA, 0xBB } } };
			using (FileStream fs = File.Create("patch.dat"))
				new BinaryFormatter().Serialize(fs, patch);
		}

		// Mod shows a message box after each action: close it as soon as it opens.
		static void Answer(Action action)
		{
			Timer timer = new Timer { Interval = 100 };
			// This Windows Forms timer ticks only while the action is pumping messages.
			timer.Tick += delegate
			{
				// Copies the list first, since closing a form changes the collection.
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					form.Close();
			};
			timer.Start();
			action();
			timer.Stop();
		}

		Mod NewMod()
		{
			return new Mod(new Ini.IniFile("config.ini"));
		}

		Boolean Recorded(Mod mod)
		{
			// A new ModCollection for the game folder is built on every call rather than reused.
			return new ModCollection(game).Contains(mod);
		}

		void AssertInstalled(Mod mod)
		{
			Assert.Equal("blue", File.ReadAllText(Path.Combine(game, "car.txt")));
			// The file that was replaced survives as a .bak copy.
			Assert.Equal("red", File.ReadAllText(Path.Combine(game, "car.txt.bak")));
			Assert.Equal("wheel", File.ReadAllText(Path.Combine(game, "data", "wheel.txt")));
			Assert.Equal(new byte[] { 0, 1, 0xAA, 0xBB, 4, 5 }, File.ReadAllBytes(Path.Combine(game, "game.bin")));
			Assert.True(Recorded(mod));
		}

		void AssertUninstalled(Mod mod)
		{
			Assert.Equal("red", File.ReadAllText(Path.Combine(game, "car.txt")));
			// Uninstall puts the original back and drops the backup.
			Assert.False(File.Exists(Path.Combine(game, "car.txt.bak")));
			Assert.Equal(original, File.ReadAllBytes(Path.Combine(game, "game.bin")));
			Assert.False(Recorded(mod));
		}

		[Fact]
		public void ReadsModFromConfig()
		{
			Mod mod = NewMod();

			Assert.Equal("Blue 1.0", mod.Name);
			Assert.Equal("Racer", mod.Game);
			Assert.Equal("Red", mod.Replacement);
			Assert.Equal("Jane", mod.Author);
			Assert.Equal("example.org", mod.Site);
			Assert.Equal("jane@example.org", mod.Email);
			// "site" belongs to [author], so it reads empty in [mod].
			Assert.Equal("", new Ini.IniFile("config.ini").IniReadValue("mod", "site"));
			Assert.Equal("", new Ini.IniFile("missing.ini").IniReadValue("mod", "name"));

			// patch.dat may hold only a patch: another type is refused as it is read, and the mod still opens.
			using (FileStream fs = File.Create("patch.dat"))
				new BinaryFormatter().Serialize(fs, new List<String>());
			Answer(() => Assert.Equal("Blue 1.0", NewMod().Name));
		}

		[Fact]
		public void InstallCopiesPatchesAndRecords()
		{
			Mod mod = NewMod();

			Answer(() => mod.Install(game));
			AssertInstalled(mod);

			// Install, Uninstall, Install again in one run.
			Answer(() => mod.Uninstall(game));
			Answer(() => mod.Install(game));
			AssertInstalled(mod);
		}

		[Fact]
		public void InstallWithMissingPatchTargetRecordsNothing()
		{
			// Overwrites the constructor's patch so that it targets a file absent from the game
			// folder.
			WritePatch("\\missing.bin");
			Mod mod = NewMod();

			Answer(() => mod.Install(game));

			Assert.False(Recorded(mod));
		}

		[Fact]
		public void UninstallRestoresGameFolder()
		{
			Mod mod = NewMod();

			// Uninstall on a fresh game folder writes nothing there.
			Answer(() => mod.Uninstall(game));
			Assert.False(File.Exists(Path.Combine(game, "mods.dat")));

			// Install twice, then Uninstall, in one run.
			Answer(() => mod.Install(game));
			Answer(() => mod.Install(game));
			AssertInstalled(mod);
			Answer(() => mod.Uninstall(game));

			AssertUninstalled(mod);
		}
	}
}
