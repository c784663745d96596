/*
 * Drives MainWindow without user input, finding menu items by their text and the output box by
 * type. It checks that the saved window size comes back, that a script runs again from the File
 * menu, and that favorites are added, run and removed. Each new MainWindow reads settings.xml and
 * favorite.xml again, so a later window shows what an earlier one saved. Favorite and Settings are
 * also tested directly for adding, loading and saving.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using mashie;

/// <summary>
/// Needs a display, as xvfb-run gives the README's test command. Each test keeps mashie's files
/// in a folder of its own through XDG_CONFIG_HOME, Mono's application-data folder.
/// </summary>
public class MainWindowTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets an empty config folder.
	/// </summary>
	string config = Scripts.NewDir ();

	public MainWindowTests ()
	{
		Environment.SetEnvironmentVariable ("XDG_CONFIG_HOME", config);
	}

	public void Dispose ()
	{
		// Clearing the variable hands later tests back the default application-data folder.
		Environment.SetEnvironmentVariable ("XDG_CONFIG_HOME", null);
	}

	/// <summary>
	/// Returns null when no item under that menu has that text, which lets tests assert that an
	/// item is absent.
	/// </summary>
	static ToolStripItem Item (MainWindow window, string menu, string item)
	{
		foreach (ToolStripMenuItem top in window.MainMenuStrip.Items) {
			foreach (ToolStripItem i in top.DropDownItems) {
				if (top.Text == menu && i.Text == item) {
					return i;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// MainWindow adds one TextBox, the output box, so the first match is it.
	/// </summary>
	static string Output (MainWindow window)
	{
		foreach (Control control in window.Controls) {
			if (control is TextBox) {
				return control.Text;
			}
		}
		return null;
	}

	[Fact]
	public void TheWindowOpensAtTheSizeItClosedWith ()
	{
		MainWindow window = new MainWindow ();
		// Settings.Load returns null for a missing file, so the window takes a new Settings' size,
		// expected here to be 640 by 480.
		Assert.Equal (new Size (640, 480), window.Size);
		// Show is needed so that Close raises FormClosed, where the size is saved.
		window.Show ();
		window.Size = new Size (500, 300);
		window.Close ();
		using (MainWindow again = new MainWindow ()) {
			Assert.Equal (new Size (500, 300), again.Size);
		}
	}

	[Fact]
	public void AScriptRunsAgainAndItsOutputOrErrorsShow ()
	{
		// The script writes a static count, the file name of a[0], and a[1]. Run passes
		// mashie.exe's path and the script path.
		string file = Scripts.Write (Scripts.NewDir (), "Hi.cs", "public class Hi { static int n; public static void Main(string[] a) { System.Console.Write(++n + System.IO.Path.GetFileName(a[0]) + a[1]); } }\n");
		using (MainWindow window = new MainWindow ()) {
			window.Run (file);
			Assert.Equal ("1mashie.exe" + file, Output (window));
			// The File menu's run item runs fileName again, and the count reaching 2 shows the
			// cached build was reused.
			Item (window, "ファイル", "実行").PerformClick ();
			Assert.Equal ("2mashie.exe" + file, Output (window));
			File.WriteAllText (file, "public class Hi {\n  public static void Main(string[] a) { nope(); }\n}\n");
			// A write time in the future makes the changed file newer than its build, so it is
			// rebuilt and fails.
			File.SetLastWriteTime (file, DateTime.Now.AddMinutes (1));
			Item (window, "ファイル", "実行").PerformClick ();
			Assert.StartsWith ("エラー CS0103: ", Output (window));
			// Run shows a CodeException's error text, which ends with the short file name, the
			// line and a newline.
			Assert.EndsWith ("(at Hi.cs:2)\n", Output (window));
		}
	}

	[Fact]
	public void FavoritesAreKeptRunAndRemoved ()
	{
		string file = Scripts.Write (Scripts.NewDir (), "Fav.cs", "public class Fav { public static void Main(string[] a) { System.Console.Write(\"fav\"); } }\n");
		using (MainWindow window = new MainWindow ()) {
			window.Run (file);
			// The favorite is saved to favorite.xml when added, so it outlives this window.
			Item (window, "お気に入り", "追加").PerformClick ();
		}
		using (MainWindow window = new MainWindow ()) {
			// Its title is the file name because it was added with an empty title. Clicking it
			// runs the script.
			Item (window, "お気に入り", "Fav.cs").PerformClick ();
			Assert.Equal ("fav", Output (window));
			// The remove item drops the entry whose file matches fileName, which the click above
			// set.
			Item (window, "お気に入り", "削除").PerformClick ();
			Assert.Null (Item (window, "お気に入り", "Fav.cs"));
			Item (window, "お気に入り", "追加").PerformClick ();
			// The third window shows that clearing the list was saved as well.
			Item (window, "お気に入り", "すべて削除").PerformClick ();
		}
		using (MainWindow window = new MainWindow ()) {
			Assert.Null (Item (window, "お気に入り", "Fav.cs"));
		}
	}

	[Fact]
	public void AddingAFileAgainUpdatesItsTitleAndAnEmptyTitleGivesItsName ()
	{
		Favorite favorite = new Favorite ();
		// An empty file name adds nothing and returns null.
		Assert.Null (favorite.Add ("", "x"));
		Assert.Equal ("a.cs", favorite.Add ("/d/a.cs", "").title);
		// Adding the same file again updates its title instead of adding a second entry.
		Assert.Equal ("A", favorite.Add ("/d/a.cs", "A").title);
		Assert.Equal (1, favorite.Count);
	}

	[Fact]
	public void AMissingFileLoadsAsNoFavoritesButAsNoSettings ()
	{
		string missing = Path.Combine (config, "missing.xml");
		Assert.Empty (Favorite.Load (missing).items);
		// A missing file gives an empty Favorite but a null Settings. The constructor handles that
		// null.
		Assert.Null (Settings.Load (missing));
	}

	[Fact]
	public void ASavedFavoriteLoadsBackWithTheSameItems ()
	{
		string path = Path.Combine (config, "favorite.xml");
		Favorite favorite = new Favorite ();
		favorite.Add ("/d/a.cs", "");
		favorite.Add ("/d/b.vb", "B");
		Assert.True (favorite.Save (path));
		Favorite loaded = Favorite.Load (path);
		// Items come back in the order they were added, and the empty title saved as the file
		// name.
		Assert.Equal (new[] { "/d/a.cs", "/d/b.vb" }, loaded.items.ConvertAll (i => i.fileName));
		Assert.Equal (new[] { "a.cs", "B" }, loaded.items.ConvertAll (i => i.title));
	}
}
