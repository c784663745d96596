/*
 * Runs scripts in a separate application domain through MarshalCodeUtility, MarshalCodeProxy and
 * MarshalCodeBuilder. Console writes inside the domain go to the writers that are passed in.
 * References and provider options travel into the domain, and results and CodeErrors come back
 * out. The last case checks that a CodeException keeps its errors through binary serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using mash;

/// <summary>
/// A new domain loads mash from the default domain's base folder, so these need MONO_PATH to name
/// the tests' output folder, as the README's test command does.
/// </summary>
public class MarshalTests {
  [Fact]
  public void ExecuteRunsInADomainOfItsOwnThatRemoveCacheUnloads() {
    string file = Scripts.Write(Scripts.NewDir(), "Where.cs", "public class Where { public static object Main(string[] a) { System.Console.Write(a[0]); System.Console.Error.Write(\"!\"); return System.AppDomain.CurrentDomain; } }\n");
    StringWriter output = new StringWriter();
    StringWriter error = new StringWriter();
    // The string array is wrapped in an object array so that it fills Main's single string[]
    // parameter.
    AppDomain domain = (AppDomain) MarshalCodeUtility.Execute(file, "", null, CodeTypes.Auto, "", "", new object[] { new[] { "hi" } }, output, error);
    Assert.Equal("hi", output.ToString());
    Assert.Equal("!", error.ToString());
    Assert.Equal("WhereDomain", domain.FriendlyName);
    MarshalCodeUtility.RemoveCache(file);
    // Once RemoveCache has run, reading the domain throws AppDomainUnloadedException, showing that
    // RemoveCache unloads the domain.
    Assert.Throws<AppDomainUnloadedException>(() => domain.FriendlyName);
  }

  [Fact]
  public void ExecuteHandsReferencesAndProviderOptionsIntoTheDomain() {
    string file = Path.Combine(Scripts.NewDir(), "Xml.cs");
    string source = "public class Xml { public static int Main() { var d = new System.Xml.XmlDocument(); return 7 + d.ChildNodes.Count; } }\n";
    string[] references = { "System.Xml.dll" };
    // The XmlDocument has no child nodes, so 7 + 0.
    Assert.Equal(7, MarshalCodeUtility.Execute(file, source, references));
    Dictionary<string, string> options = new Dictionary<string, string> { { "CompilerVersion", "v2.0" } };
    // The added space makes the text differ from the previous call, so a new build is made with
    // the v2.0 option, and "var" fails with CS1644.
    CodeException e = Assert.Throws<CodeException>(() => MarshalCodeUtility.Execute(file, source + " ", references, CodeTypes.Auto, "", "", null, null, null, options));
    Assert.Equal("CS1644", e.errors.items[0].no);
  }

  [Fact]
  public void MarshalCodeBuilderCarriesResultsAndErrorsAcrossDomains() {
    string file = Path.Combine(Scripts.NewDir(), "Say.cs");
    using (MarshalCodeProxy proxy = new MarshalCodeProxy()) {
      MarshalCodeBuilder builder = proxy.Builder;
      Assert.True(builder.Parse(file, "public class Say { public static int It(string s) { System.Console.Write(s); return s.Length; } }\n"));
      Assert.True(builder.Build());
      StringWriter output = new StringWriter();
      // The output writer receives the script's Console.Write, and the error writer may be null.
      Assert.Equal(2, builder.InvokeStatic("Say", "It", new object[] { "ok" }, output, null));
      Assert.Equal("ok", output.ToString());
      builder.Parse(file, "public class Say {\n  int F() { return nope; }\n}\n");
      Assert.False(builder.Build());
      CodeError error = Assert.Single(builder.Result.errors.items);
      // ToString gives the error's number, its message, and the short file name with the line.
      Assert.Equal("エラー CS0103: " + error.message + " (at Say.cs:2)", error.ToString());
    }
  }

  [Fact]
  public void ACodeExceptionKeepsItsErrorsWhenSerialized() {
    CodeErrorCollection errors = new CodeErrorCollection();
    errors.items.Add(new CodeError { fileName = "A.cs", line = 3, no = "CS1002", message = "; expected" });
    BinaryFormatter formatter = new BinaryFormatter();
    MemoryStream stream = new MemoryStream();
    formatter.Serialize(stream, new CodeException(errors));
    stream.Position = 0;
    CodeException copy = (CodeException) formatter.Deserialize(stream);
    // The copy's ToString lists each error on its own line, followed by a newline.
    Assert.Equal("エラー CS1002: ; expected (at A.cs:3)\n", copy.ToString());
  }
}
