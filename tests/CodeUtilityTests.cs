using System;
using System.IO;
using Xunit;
using mash;

public class CodeUtilityTests {
  // A new build starts counting at 1; a kept build goes on counting.
  const string counter = "public class Count { static int n; public static int Main() { return ++n; } }\n";

  /// <summary>
  /// Passes empty source, so the file is read from disk, with no references, CodeTypes.Auto, no
  /// method name and no arguments.
  /// </summary>
  static object Run(string fileName, string source = "") {
    return CodeUtility.Execute(fileName, source, null, CodeTypes.Auto, "", "", null);
  }

  [Fact]
  public void ExecuteRunsAFileOrSourceTextUnderAFileName() {
    string dir = Scripts.NewDir();
    string file = Scripts.Write(dir, "Sum.cs", "public class Sum { public static int Add(int a, int b) { return a + b; } }\n");
    // The named method Add gets 2 and 3 as its arguments and returns 5.
    Assert.Equal(5, CodeUtility.Execute(file, "", null, CodeTypes.Auto, "", "Add", new object[] { 2, 3 }));
    // The source text is compiled under a file name that has no file on disk, with System.Xml.dll
    // as an extra reference.
    Assert.Equal(4, CodeUtility.Execute(Path.Combine(dir, "Text.cs"), "public class Text { public static int Main() { return 4; } }", new[] { "System.Xml.dll" }));
  }

  [Fact]
  public void ABuildIsKeptUntilTheFileTheTextOrAnImportChanges() {
    string dir = Scripts.NewDir();
    string lib = Scripts.Write(dir, "Lib.cs", "public class Lib { }\n");
    string file = Scripts.Write(dir, "Count.cs", "#pragma import \"Lib.cs\"\n" + counter);
    // The counter's Main returns ++n on a static field. So 1 means a fresh build, and 2 means the
    // same loaded build ran again.
    Assert.Equal(1, Run(file));
    Assert.Equal(2, Run(file));
    // Setting the write time a minute ahead makes the file newer than its build, so the counter
    // starts again at 1.
    File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
    Assert.Equal(1, Run(file));
    // A newer write time on an imported file also forces a rebuild.
    File.SetLastWriteTime(lib, DateTime.Now.AddMinutes(1));
    Assert.Equal(1, Run(file));
    // Text that differs from the file's contents (it lacks the import line) builds anew, giving 1.
    // The same text again gives 2, and one added newline is new text, giving 1.
    Assert.Equal(1, Run(file, counter));
    Assert.Equal(2, Run(file, counter));
    Assert.Equal(1, Run(file, counter + "\n"));
    // Going back from source text to the file builds again.
    Assert.Equal(1, Run(file));
    // RemoveCache drops only this file's build. ClearCache below drops every build.
    CodeUtility.RemoveCache(file);
    Assert.Equal(1, Run(file));
    CodeUtility.ClearCache();
    Assert.Equal(1, Run(file));
  }

  [Fact]
  public void AMissingImportIsReportedWithTheImportingFileAndLineWhileOthersLoad() {
    string dir = Scripts.NewDir();
    string found = Scripts.Write(dir, "Found.cs", "public class Found { }\n");
    string file = Scripts.Write(dir, "Root.cs", "public class Root { }\n#pragma import \"Gone.cs\"\n#pragma import \"Found.cs\"\n");
    CodeBuilder builder = new CodeBuilder();
    // Parse returns false but still reads the later import.
    Assert.False(builder.Parse(file));
    CodeError error = Assert.Single(builder.Result.errors.items);
    Assert.Equal(file, error.fileName);
    Assert.Equal(2, error.line);
    Assert.True(builder.Result.ContainsSource(found));
    // Execute turns the same parse error into a CodeException.
    Assert.Throws<CodeException>(() => Run(file));
  }

  [Fact]
  public void CompileErrorsPointAtTheFileAndLineTheyAreIn() {
    string dir = Scripts.NewDir();
    string imported = Scripts.Write(dir, "Imported.cs", "public class Imported {\n  int F() { return missing; }\n}\n");
    string file = Scripts.Write(dir, "Lines.cs", "#pragma import \"Imported.cs\"\n#pragma cs\npublic class Lines {\n  int G() { return absent; }\n}\n");
    CodeBuilder builder = new CodeBuilder();
    Assert.True(builder.Parse(file));
    Assert.False(builder.Build());
    Assert.Contains(builder.Result.errors.items, e => e.fileName == file && e.line == 4 && e.no == "CS0103");
    Assert.Contains(builder.Result.errors.items, e => e.fileName == imported && e.line == 2 && e.no == "CS0103");
  }

  [Fact]
  public void ACompilerDirectiveSetsOrRemovesAProviderOption() {
    string dir = Scripts.NewDir();
    CodeBuilder builder = new CodeBuilder();
    builder.Parse(Path.Combine(dir, "Opt.cs"), "#pragma compiler \"CompilerVersion=\"\n#pragma compiler \"Other = x\"\n");
    Assert.False(builder.ProviderOptions.ContainsKey("CompilerVersion"));
    Assert.Equal("x", builder.ProviderOptions["Other"]);
  }

  [Fact]
  public void CodeBuilderBuildsWithReferencesAndOptionsAndInvokes() {
    string file = Path.Combine(Scripts.NewDir(), "Xml.cs");
    string source = "public class Xml { public static int Go(int a) { var d = new System.Xml.XmlDocument(); return a + d.ChildNodes.Count; } }\n";
    CodeBuilder builder = new CodeBuilder();
    builder.AddReferenceAssembly("System.Xml.dll");
    Assert.True(builder.Parse(file, source));
    Assert.True(builder.Build());
    Assert.Equal(3, builder.InvokeStatic("Xml", "Go", new object[] { 3 }));
    // C# 2 has no "var", so with CompilerVersion v2.0 the same source fails with CS1644.
    builder.ProviderOptions["CompilerVersion"] = "v2.0";
    builder.Parse(file, source);
    Assert.False(builder.Build());
    Assert.Equal("CS1644", builder.Result.errors.items[0].no);
  }
}
