using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using mash;

public class CodeBuilder {
  private CodeTypes _codeType = CodeTypes.Auto;
  private Assembly _assembly;

  public CodeBuilder() : this(CodeTypes.Auto) {
  }

  // 参照アセンブリ名
  private List<string> _referenceAssemblies = new List<string>();
  public List<string> ReferenceAssemblies { get { return _referenceAssemblies; } }

  // 言語
  public CodeTypes Type { get { return _codeType; } set { _codeType = value; } }

  // 実行結果
  private CodeResult _codeResult = new CodeResult();
  public CodeResult Result { get { return _codeResult; } }
  /// <summary>
  /// Null until a Build succeeds; Clear and every Parse reset it.
  /// </summary>
  public Assembly Assembly { get { return _assembly; } }

  // .Net 3.5 の機能を使用する
  private Dictionary<string, string> _providerOptions = new Dictionary<string, string>();
  public Dictionary<string, string> ProviderOptions { get { return _providerOptions; } }

  public CodeBuilder(CodeTypes codeType) {
    _codeType = codeType;
    _providerOptions["CompilerVersion"] = "v3.5";
  }

  // 消去する
  public void Clear() {
    _codeResult = new CodeResult();
    _assembly = null;
  }

  // 参照アセンブリ名を消去する
  public void ClearReferenceAssembly() {
    _referenceAssemblies.Clear();
  }

  // 参照アセンブリ名を追加する
  public void AddReferenceAssembly(string referenceAssembly) {
    _referenceAssemblies.Add(referenceAssembly);
  }

  // ソースファイルを解析して実行結果に追加する
  public bool Parse(string fileName) {
    try {
      // A path that GetFullPath rejects is kept as given and passed on unchanged.
      fileName = Path.GetFullPath(fileName);
    } catch {
    }
    string source = File.ReadAllText(fileName);
    return Parse(fileName, source);
  }

  // ソースコードを解析して実行結果に追加する
  public bool Parse(string fileName, string source) {
    string curDir = Environment.CurrentDirectory;

    // Each Parse starts from an empty result, so sources from an earlier Parse never reach the
    // next Build.
    Clear();
    try {
      parse(fileName, source, false);
    } finally {
      // parse moves the current directory to each file's folder while it resolves imports; the
      // finally puts it back even when a read throws.
      Environment.CurrentDirectory = curDir;
    }
    return !_codeResult.Failed;
  }

  // 実行結果に従いコンパイルしアセンブリを作成する
  // (あらかじめParseメソッドで実行結果を作成しておく)
  public bool Build() {
    // Errors from parsing, such as a missing import, stop Build before anything is compiled.
    if (_codeResult.Failed) {
      return false;
    }

    string curDir = Environment.CurrentDirectory;
    build();
    Environment.CurrentDirectory = curDir;

    return (_assembly != null);
  }

  // ソースコード解析
  private void parse(string fileName, string source, bool imported) {
    try {
      fileName = Path.GetFullPath(fileName);
    } catch {
    }
    string curDir = Environment.CurrentDirectory;
    // Relative import paths in this file then resolve against the file's own folder, so nested
    // imports are relative to the file that imports them.
    Environment.CurrentDirectory = Path.GetDirectoryName(fileName);

    bool file = false;
    StringBuilder sb = new StringBuilder();
    List<string> referenceAssemblies = new List<string>();
    List<string> impPaths = new List<string>();
    List<int> impLines = new List<int>();

    // An empty source gives no lines, so the file flag stays false and no CodeSource is added for
    // it.
    string[] strs = (source != "") ? source.Split('\n') : null;
    for (int i = 0, l = strs != null ? strs.Length : 0; i < l; i++) {
      string str = strs[i];
      string tmp = str.Trim();

      if (tmp.StartsWith("#pragma")) {
        tmp = tmp.Substring(7).Trim();

        //link
        if (tmp.StartsWith("link")) {
          // A doubled backslash becomes one and surrounding quotes are stripped, so
          // "C:\\lib\\a.dll" turns into C:\lib\a.dll.
          string link = tmp.Substring(4).Trim().Replace("\\\\", "\\");
          if (link.StartsWith("\"")) link = link.Substring(1).Trim();
          if (link.EndsWith("\"")) link = link.Substring(0, link.Length - 1).Trim();
          // Only the file name of the link is searched for: the first match anywhere under the
          // executable's folder replaces the written path, and with no match the path stays as
          // written.
          string exe = System.Windows.Forms.Application.ExecutablePath;
          string linkFile = Path.GetFileName(link);
          string exeDir = Path.GetDirectoryName(exe);
          if (exeDir != "") {
            string[] fs = Directory.GetFiles(exeDir, linkFile, SearchOption.AllDirectories);
            if (fs != null && fs.Length > 0) {
              link = fs[0];
            }
          }
          referenceAssemblies.Add(link);
        }
        //compiler
        else if (tmp.StartsWith("compiler")) {
          string kv = tmp.Substring(8).Trim().Replace("\\\\", "\\");
          if (kv.StartsWith("\"")) kv = kv.Substring(1).Trim();
          if (kv.EndsWith("\"")) kv = kv.Substring(0, kv.Length - 1).Trim();
          string key = kv;
          string val = "";
          // Example: CompilerVersion=v4.0 sets that provider option, while CompilerVersion with
          // nothing after it removes the key.
          int pos = kv.IndexOf("=");
          if (pos >= 0) {
            key = kv.Substring(0, pos).Trim();
            val = kv.Substring(pos + 1).Trim();
          }
          if (key != "") {
            if (val != "") {
              _providerOptions[key] = val;
            } else if (_providerOptions.ContainsKey(key)) {
              _providerOptions.Remove(key);
            }
          }
        }
        //import
        else if (tmp.StartsWith("import")) {
          string import = tmp.Substring(6).Trim().Replace("\\\\", "\\");
          if (import.StartsWith("\"")) import = import.Substring(1).Trim();
          if (import.EndsWith("\"")) import = import.Substring(0, import.Length - 1).Trim();
          impPaths.Add(import);
          impLines.Add(i + 1);
        }
        //language
        else if (tmp.ToLower().StartsWith("cs")) {
          // Matched by prefix in lower case, so cs or CSharp both select C#; the choice stays on
          // the builder for later builds.
          _codeType = CodeTypes.CSharp;
        } else if (tmp.ToLower().StartsWith("vb")) {
          _codeType = CodeTypes.VisualBasic;
        } else if (tmp.ToLower().StartsWith("js")) {
          _codeType = CodeTypes.JScript;
        }

        //pragmaは消す
        str = "";
      }

      file = true;
      sb.Append(str).Append("\n");
    }

    //ファイル
    if (file) {
      // The file is recorded before its imports are parsed, so ContainsSource stops a file that
      // imports itself, or an import cycle, from being parsed twice.
      CodeSource codeSource = new CodeSource();
      codeSource.fileName = fileName;
      codeSource.source = sb.ToString();
      codeSource.imported = imported;
      if (codeSource.imported) {
        // Only imported files keep a write time; CodeCache.isChangedImports compares it later.
        codeSource.importDate = File.GetLastWriteTime(codeSource.fileName);
      }
      _codeResult.sources.Add(codeSource);
    }

    //参照アセンブリ
    for (int i = 0; i < referenceAssemblies.Count; i++) {
      string referenceAssembly = referenceAssemblies[i];
      // Duplicates across files are dropped by exact string comparison.
      if (!_codeResult.ContainsReferenceAssembly(referenceAssembly)) {
        _codeResult.referenceAssemblies.Add(referenceAssembly);
      }
    }

    //インポートファイル
    for (int i = 0; i < impPaths.Count; i++) {
      string impPath = impPaths[i];
      try {
        impPath = Path.GetFullPath(impPath);
      } catch {
      }
      // A file imported by several files is parsed and compiled once.
      if (!_codeResult.ContainsSource(impPath)) {
        // A missing import becomes an error entry, not an exception; that makes Failed true and
        // blocks Build.
        if (!File.Exists(impPath)) {
          CodeError e = new CodeError();
          e.fileName = fileName;
          e.message = "インポートファイル '" + impPath + "' が見つかりませんでした。";
          e.line = impLines[i];
          _codeResult.errors.items.Add(e);
          continue;
        }
        string impSource = File.ReadAllText(impPath);
        parse(impPath, impSource, true);
      }
    }

    // Restoring here makes the importing file's remaining imports resolve against its own folder
    // again.
    Environment.CurrentDirectory = curDir;
  }

  // アセンブリ作成
  private void build() {
    List<string> sourceFiles= new List<string>();
    foreach (CodeSource source in _codeResult.sources) {
      sourceFiles.Add(source.source);
    }

    //言語別CodeDomProviderのコードを生成
    //.Net 3.5以上を使う場合はProviderOptions["CompilerVersion"] = "v3.5"; を追加
    CodeTypes codeType = _codeType;
    // With Auto, the first source ending in .cs, .vb or .js decides; if none matches, the final
    // else below picks C#.
    if (codeType == CodeTypes.Auto) {
      foreach (CodeSource sourceFile in _codeResult.sources) {
        string ext = Path.GetExtension(sourceFile.fileName).ToLower();
        if (ext == ".cs") {
          codeType = CodeTypes.CSharp;
          break;
        } else if (ext == ".vb") {
          codeType = CodeTypes.VisualBasic;
          break;
        } else if (ext == ".js") {
          codeType = CodeTypes.JScript;
          break;
        }
      }
    }
    CodeDomProvider provider = null;
    if (codeType == CodeTypes.JScript) {
      // The JScript provider is created without the provider options.
      provider = new Microsoft.JScript.JScriptCodeProvider();
    } else if (codeType == CodeTypes.VisualBasic) {
      provider = (_providerOptions.Count > 0) ? new Microsoft.VisualBasic.VBCodeProvider(_providerOptions) : new Microsoft.VisualBasic.VBCodeProvider();
    } else {
      provider = (_providerOptions.Count > 0) ? new Microsoft.CSharp.CSharpCodeProvider(_providerOptions) : new Microsoft.CSharp.CSharpCodeProvider();
    }

    // パラメータ設定
    CompilerParameters param = new CompilerParameters();
    param.GenerateExecutable = false;
    // Nothing is written as an assembly file; the result is reached only through
    // res.CompiledAssembly.
    param.GenerateInMemory = true;
    param.IncludeDebugInformation = false;
    foreach (string referenceAssembly in _referenceAssemblies) {
      param.ReferencedAssemblies.Add(referenceAssembly);
    }
    foreach (string referenceAssembly in _codeResult.referenceAssemblies) {
      param.ReferencedAssemblies.Add(referenceAssembly);
    }
    // コンパイル
    CompilerResults res = provider.CompileAssemblyFromSource(param, sourceFiles.ToArray());

    // The assembly is taken only when the compiler reports no entries at all; every entry, with
    // its isWarning flag, goes into the error list.
    if (res.Errors.Count > 0) {
      foreach (CompilerError err in res.Errors) {
        int no = -1;
        // A reported file name is mapped back to a source by the number in its second extension:
        // x.1.cs gives ".1", then 1, then sources[1]. Names without such a number leave fileName
        // empty.
        string ext = Path.GetExtension(Path.GetFileNameWithoutExtension(err.FileName));
        if (ext.Length > 1) {
          int.TryParse(ext.Substring(1), out no);
        }

        string fileName = "";
        if (no >= 0 && no < _codeResult.sources.Count) {
          fileName = _codeResult.sources[no].fileName;
        }

        CodeError e = new CodeError();
        e.fileName = fileName;
        e.message = err.ErrorText;
        e.no = err.ErrorNumber;
        e.line = err.Line;
        e.column = err.Column;
        e.isWarning = err.IsWarning;
        _codeResult.errors.items.Add(e);
      }
    } else {
      _assembly = res.CompiledAssembly;
    }
  }

  // アセンブリ内のstaticメソッドを実行
  public object InvokeStatic(string className, string methodName, object[] methodParameters) {
    if (_assembly == null) {
      throw new Exception("アセンブリがありません。");
    }

    // GetType needs the namespace-qualified name and returns null when nothing matches.
    System.Type type = _assembly.GetType(className);
    if (type == null) {
      throw new Exception("型 " + className + " がありません。");
    }

    // GetMethod with a name alone finds only public methods and throws AmbiguousMatchException
    // when the name is overloaded.
    MethodInfo method = type.GetMethod(methodName);
    if (method == null) {
      throw new Exception("メソッド " + methodName + " がありません。");
    }

    // A null target invokes a static method; an exception thrown inside it arrives wrapped in
    // TargetInvocationException, which MainClass unwraps.
    return method.Invoke(null, methodParameters);
  }
}
