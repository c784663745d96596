using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using mash;

[Serializable]
public class CodeResult {
  public bool Failed { get { return errors.items.Count > 0; } }
  public List<string> referenceAssemblies = new List<string>();
  public List<CodeSource> sources = new List<CodeSource>();
  public CodeErrorCollection errors = new CodeErrorCollection();

  public bool ContainsReferenceAssembly(string referenceAssembly) {
    foreach (string item in referenceAssemblies) {
      if (item == referenceAssembly) return true;
    }
    return false;
  }

  public bool ContainsSource(string fileName) {
    foreach (CodeSource item in sources) {
      if (item.fileName == fileName) return true;
    }
    return false;
  }
}

[Serializable]
public class CodeSource {
  public string fileName = "";
  public string source = "";
  public bool imported = false;
  /// <summary>
  /// Set only for imported sources.
  /// </summary>
  public DateTime importDate;
}
