using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using mash;

namespace mashie
{
	/// <summary>
	/// Runs a script through mash and shows what it wrote. The window's size is kept in settings.xml
	/// and the favorites in favorite.xml, in the folder mashie of the user's application data.
	/// </summary>
	public class MainWindow : Form
	{
		string folder = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "mashie");
		Settings settings;
		Favorite favorite;
		// The open script; empty until one is opened.
		string fileName = "";
		TextBox output = new TextBox ();
		ToolStripMenuItem favoriteMenu = new ToolStripMenuItem ("お気に入り");

		public MainWindow ()
		{
			Text = "mashie";
			settings = Settings.Load (Path.Combine (folder, "settings.xml"));
			if (settings == null) {
				settings = new Settings ();
			}
			Size = settings.size;
			favorite = Favorite.Load (Path.Combine (folder, "favorite.xml"));

			output.Multiline = true;
			output.ReadOnly = true;
			output.ScrollBars = ScrollBars.Both;
			output.WordWrap = false;
			output.Dock = DockStyle.Fill;

			ToolStripMenuItem fileMenu = new ToolStripMenuItem ("ファイル");
			fileMenu.DropDownItems.Add ("開く...", null, OnOpen);
			fileMenu.DropDownItems.Add ("実行", null, delegate { Run (fileName); });
			MenuStrip menu = new MenuStrip ();
			menu.Items.Add (fileMenu);
			menu.Items.Add (favoriteMenu);
			MainMenuStrip = menu;
			Controls.Add (output);
			Controls.Add (menu);
			FillFavoriteMenu ();
		}

		void OnOpen (object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog ()) {
				dialog.Filter = "スクリプト (*.cs;*.vb;*.js)|*.cs;*.vb;*.js|すべてのファイル (*.*)|*.*";
				if (dialog.ShowDialog (this) == DialogResult.OK) {
					Run (dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Makes file the open script and runs it as mash does, with the path of mashie.exe and the
		/// file as its arguments. Nothing runs while no script is open.
		/// </summary>
		public void Run (string file)
		{
			if (file == "") {
				return;
			}
			fileName = file;
			Text = "mashie - " + Path.GetFileName (file);
			StringWriter writer = new StringWriter ();
			string[] args = { Assembly.GetExecutingAssembly ().Location, file };
			try {
				MarshalCodeUtility.Execute (file, "", null, CodeTypes.Auto, "", "", new object[] { args }, writer, writer);
				output.Text = writer.ToString ();
			} catch (CodeException e) {
				output.Text = e.errors.ToString ();
			} catch (Exception e) {
				output.Text = e.Message;
			}
		}

		void FillFavoriteMenu ()
		{
			favoriteMenu.DropDownItems.Clear ();
			favoriteMenu.DropDownItems.Add ("追加", null, delegate {
				favorite.Add (fileName, "");
				SaveFavorite ();
			});
			favoriteMenu.DropDownItems.Add ("削除", null, delegate {
				favorite.Remove (favorite.items.Find (item => item.fileName == fileName));
				SaveFavorite ();
			});
			favoriteMenu.DropDownItems.Add ("すべて削除", null, delegate {
				favorite.Clear ();
				SaveFavorite ();
			});
			if (favorite.Count > 0) {
				favoriteMenu.DropDownItems.Add (new ToolStripSeparator ());
			}
			foreach (FavoriteItem item in favorite.items) {
				string file = item.fileName;
				favoriteMenu.DropDownItems.Add (item.title, null, delegate { Run (file); });
			}
		}

		void SaveFavorite ()
		{
			Directory.CreateDirectory (folder);
			favorite.Save (Path.Combine (folder, "favorite.xml"));
			FillFavoriteMenu ();
		}

		protected override void OnFormClosed (FormClosedEventArgs e)
		{
			settings.size = Size;
			Directory.CreateDirectory (folder);
			settings.Save (Path.Combine (folder, "settings.xml"));
			base.OnFormClosed (e);
		}
	}
}
