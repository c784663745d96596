using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// mash keeps its caches, the current directory and the console in static state, so the tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Script files in a folder of each test's own, and mash.exe run with mono as its users run it.
/// </summary>
public static class Scripts {
  public static string NewDir() {
    string dir = Path.Combine(Path.GetTempPath(), "mash-tests", Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dir);
    return dir;
  }

  public static string Write(string dir, string name, string text) {
    string path = Path.Combine(dir, name);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    File.WriteAllText(path, text);
    return path;
  }

  public static (int code, string output, string error) Mash(string dir, params string[] args) {
    ProcessStartInfo info = new ProcessStartInfo("mono");
    info.Arguments = "\"" + typeof(MainClass).Assembly.Location + "\"";
    foreach (string arg in args) {
      info.Arguments += " \"" + arg + "\"";
    }
    info.WorkingDirectory = dir;
    info.UseShellExecute = false;
    info.RedirectStandardOutput = true;
    info.RedirectStandardError = true;
    using (Process process = Process.Start(info)) {
      Task<string> error = process.StandardError.ReadToEndAsync();
      string output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      return (process.ExitCode, output, error.Result);
    }
  }
}
