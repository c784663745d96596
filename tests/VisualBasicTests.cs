/*
 * Runs Visual Basic scripts through the vbnc compiler found on PATH, both through mash.exe and
 * through CodeBuilder. Compile errors must come back pointing at the .vb file and its line.
 */
using System.IO;
using Xunit;

/// <summary>
/// Needs stubs/ on PATH, as the README's test command puts it, for the vbnc stand-in.
/// </summary>
public class VisualBasicTests {
  [Fact]
  public void AVisualBasicFileRunsThroughMash() {
    string dir = Scripts.NewDir();
    Scripts.Write(dir, "Hi.vb", "Imports System\nPublic Class Hi\n  Public Shared Function Main(args As String()) As Integer\n    Console.Write(\"Hi \" & args(2))\n    Return 5\n  End Function\nEnd Class\n");
    // args(2) is x, after the exe path and the file name.
    var run = Scripts.Mash(dir, "Hi.vb", "x");
    Assert.Equal(5, run.code);
    Assert.Equal("Hi x", run.output);
  }

  [Fact]
  public void AVisualBasicCompileErrorComesBackWithItsFileAndLine() {
    string file = Scripts.Write(Scripts.NewDir(), "Bad.vb", "Public Class Bad\n  Public Shared Function Main() As Integer\n\n    Return nope\n  End Function\nEnd Class\n");
    CodeBuilder builder = new CodeBuilder();
    Assert.True(builder.Parse(file));
    Assert.False(builder.Build());
    mash.CodeError error = Assert.Single(builder.Result.errors.items);
    Assert.Equal(file, error.fileName);
    Assert.Equal(4, error.line);
    // BC30451 is the Visual Basic number for a name that is not declared.
    Assert.Equal("BC30451", error.no);
  }
}
