/*
 * Starts mash.exe as a process of its own through Scripts.Mash, then reads its exit code, standard
 * output and standard error. The cases cover how Main is picked and given its arguments, how typed
 * options become arguments, and how the language is chosen. Others cover import, link and compiler
 * directives, the option for running in a new domain, and the failures. Every failure here, usage
 * included, ends with exit status 255, which is -1 kept to its low eight bits.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// mash.exe keeps its options in static fields, so each case runs it as a process of its own.
/// </summary>
public class CommandLineTests {
  /// <summary>
  /// Hello writes its arguments joined by "|" and returns 3, so both the argument array and the
  /// exit code can be checked.
  /// </summary>
  const string hello = "using System;\npublic class Hello {\n  public static int Main(string[] args) {\n    Console.Write(string.Join(\"|\", args));\n    return 3;\n  }\n}\n";
  /// <summary>
  /// This is the line mash prints for the one JS0000 error that the JScriptCodeProvider adds to
  /// every build.
  /// </summary>
  const string noJScript = "エラー JS0000: JScript .NET のコンパイラはこの環境にありません。";

  [Fact]
  public void RunsMainWithTheExeTheFileAndTheArgumentsAndExitsWithItsInt() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Hello.cs", hello);
    var run = Scripts.Mash(dir, "Hello.cs", "a", "b");
    Assert.Equal(3, run.code);
    // The script's arguments are mash.exe's own path, then the file name as typed (relative to the
    // working folder), then the remaining words.
    Assert.Equal(typeof(MainClass).Assembly.Location + "|Hello.cs|a|b", run.output);
  }

  [Fact]
  public void ClassAndMethodAreChosenByOption() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Tools.cs", "namespace Space { public class Tool { public static int Go(string[] a) { return a.Length; } } }");
    // The option words are taken out of the array, so Go gets the exe path, Tools.cs and x. That
    // is a.Length 3.
    Assert.Equal(3, Scripts.Mash(dir, "Tools.cs", "x", "--class", "Space.Tool", "-m", "Go").code);
  }

  [Fact]
  public void TypedValuesAndArraysAreTheArguments() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Calc.cs", "public class Calc {\n  public static int Add(int a, long b) { return (int)(a + b); }\n  public static int Sum(int[] xs, string s, bool f) { int t = s.Length; foreach (int x in xs) t += x; return f ? t + 100 : t; }\n  public static int Flags(bool[] fs, bool f) { int n = f ? 10 : 0; foreach (bool x in fs) if (x) n++; return n; }\n}\n");
    // -i gives an int 2 and -l a long 5, so Add returns 7.
    Assert.Equal(7, Scripts.Mash(dir, "Calc.cs", "-m", "Add", "-i", "2", "-l", "5").code);
    // -i[] collects 1, 2 and 3 up to the next option, -st gives "ab" of length 2, and --bool true
    // adds 100. That makes 6 + 2 + 100 = 108.
    Assert.Equal(108, Scripts.Mash(dir, "Calc.cs", "-m", "Sum", "-i[]", "1", "2", "3", "-st", "ab", "--bool", "true").code);
    // Two true values in -bo[] count 2, and -bo true adds 10, for 12. So -bo and --bool both give
    // a bool.
    Assert.Equal(12, Scripts.Mash(dir, "Calc.cs", "-m", "Flags", "-bo[]", "true", "false", "true", "-bo", "true").code);
  }

  [Fact]
  public void AnOptionOrAPragmaOverridesTheExtension() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Hello.cs", hello);
    Scripts.Write(dir, "Prag.js", "#pragma cs\npublic class Prag { public static int Main(string[] a) { return 5; } }\n");
    // -js forces JScript on a .cs file, so the build fails with JS0000.
    var run = Scripts.Mash(dir, "Hello.cs", "-js");
    Assert.Equal(255, run.code);
    Assert.Contains(noJScript, run.error);
    Assert.Equal(5, Scripts.Mash(dir, "Prag.js").code);
  }

  [Fact]
  public void JScriptFilesGetTheStandInsError() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "hi.js", "print('hi');\n");
    var run = Scripts.Mash(dir, "hi.js");
    Assert.Equal(255, run.code);
    // Standard error holds exactly that one line and nothing else.
    Assert.Equal(noJScript + "\n", run.error);
  }

  [Fact]
  public void DirectivesImportLinkAndSetCompilerOptions() {
    string dir = Scripts.NewDir();
    // Imports resolve against the importing file's folder. lib/A.cs finds "B.cs" in lib, so Main
    // returns 41 + 1 + 0 = 42.
    Scripts.Write(dir, "Imp.cs", "#pragma import \"lib/A.cs\"\n#pragma link \"System.Xml.dll\"\npublic class Imp { public static int Main(string[] a) { return A.Value() + new System.Xml.XmlDocument().ChildNodes.Count; } }\n");
    Scripts.Write(dir, "lib/A.cs", "#pragma import \"B.cs\"\npublic class A { public static int Value() { return B.Value() + 1; } }\n");
    Scripts.Write(dir, "lib/B.cs", "public class B { public static int Value() { return 41; } }\n");
    Scripts.Write(dir, "Old.cs", "#pragma compiler \"CompilerVersion=v2.0\"\npublic class Old { public static int Main(string[] a) { var v = 1; return v; } }\n");
    Assert.Equal(42, Scripts.Mash(dir, "Imp.cs").code);
    var run = Scripts.Mash(dir, "Old.cs");
    Assert.Equal(255, run.code);
    Assert.Contains("エラー CS1644: ", run.error);
  }

  [Fact]
  public void MarshalRunsTheScriptInANewDomain() {
    string dir = Scripts.NewDir();
    // The domain is named after the class plus "Domain". a[2] being x shows that -mr is taken out
    // of the arguments.
    Scripts.Write(dir, "Dom.cs", "public class Dom { public static int Main(string[] a) { System.Console.Write(System.AppDomain.CurrentDomain.FriendlyName + a[2]); return 6; } }\n");
    var run = Scripts.Mash(dir, "Dom.cs", "x", "-mr");
    Assert.Equal(6, run.code);
    Assert.Equal("DomDomainx", run.output);
  }

  [Fact]
  public void ErrorsArePrintedAndExitWithMinusOne() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Hello.cs", hello);
    Scripts.Write(dir, "Bad.cs", "public class Bad {\n  public static int Main(string[] a) {\n\n    return nope;\n  }\n}\n");
    Scripts.Write(dir, "Throw.cs", "public class Throw { public static int Main(string[] a) { throw new System.InvalidOperationException(\"boom\"); } }\n");
    Assert.Contains("(at Bad.cs:4)", Fails(dir, "エラー CS0103: ", "Bad.cs"));
    Fails(dir, "ファイル Missing.cs は見つかりませんでした。", "Missing.cs");
    Fails(dir, "-i の値がありません。", "Hello.cs", "-i");
    Fails(dir, "をint型に変換できません。", "Hello.cs", "-i", "x");
    Fails(dir, "System.InvalidOperationException: boom", "Throw.cs");
    // No arguments at all, or -h, prints the usage text to standard output.
    foreach (string[] usage in new[] { new string[0], new[] { "Hello.cs", "-h" } }) {
      var run = Scripts.Mash(dir, usage);
      Assert.Equal(255, run.code);
      Assert.StartsWith("usage: mash.exe file", run.output);
    }
  }

  /// <summary>
  /// Returns standard error so a caller can check more of it.
  /// </summary>
  static string Fails(string dir, string message, params string[] args) {
    var run = Scripts.Mash(dir, args);
    Assert.Equal(255, run.code);
    Assert.Contains(message, run.error);
    return run.error;
  }
}
