// Stand-in for Microsoft.JScript: no JScript .NET compiler can be had here, so this provider
// compiles nothing and answers every build with one error saying so.
using System;
using System.CodeDom.Compiler;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        public override string FileExtension
        {
            get { return "js"; }
        }

        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            CompilerResults results = new CompilerResults(options.TempFiles);
            results.Errors.Add(new CompilerError("", 0, 0, "JS0000", "JScript .NET のコンパイラはこの環境にありません。"));
            return results;
        }

#pragma warning disable 0618, 0672
        public override ICodeGenerator CreateGenerator()
        {
            return null;
        }

        public override ICodeCompiler CreateCompiler()
        {
            return null;
        }
#pragma warning restore 0618, 0672
    }
}

// mash's files import this namespace; nothing in it is called.
namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
    }
}
