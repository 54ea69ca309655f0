/*
 * Builds the installer window. It shows the mod's details, read from config.ini, above a folder
 * text box and two buttons that pass the box's text to the mod's Install or Uninstall.
 */
using System;
using System.Windows.Forms;

namespace NFSModInstaller
{
	class MainForm : Form
	{
		/// <summary>
		/// The relative path resolves against the working directory when the form is built.
		/// </summary>
		Mod mod = new Mod(new Ini.IniFile("config.ini"));
		TextBox folder = new TextBox { Width = 360 };

		public MainForm()
		{
			Text = "Mod Installer";
			// The window grows and shrinks to fit the panel, so it needs no fixed size.
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
			String[] lines = { "Name: " + mod.Name, "Game: " + mod.Game, "Replacement: " + mod.Replacement,
				"Author: " + mod.Author, "Site: " + mod.Site, "Email: " + mod.Email, "Game folder:" };
			foreach (String line in lines)
				panel.Controls.Add(new Label { Text = line, AutoSize = true });
			panel.Controls.Add(folder);

			Button install = new Button { Text = "Install", AutoSize = true };
			// The folder text is read at each click, so edits made after startup take effect.
			install.Click += delegate { mod.Install(folder.Text); };
			Button uninstall = new Button { Text = "Uninstall", AutoSize = true };
			uninstall.Click += delegate { mod.Uninstall(folder.Text); };
			panel.Controls.Add(install);
			panel.Controls.Add(uninstall);
			Controls.Add(panel);
		}
	}
}
