/*
 * Keeps a CodeBuilder together with what it was built from, either a file and its write time or a
 * source string, so a caller can tell whether the builder is still current. Each IsChanged
 * overload returns true when the cache came from the other kind of input or its own input differs.
 * Otherwise it checks the imported files recorded in the builder's result.
 */
using System;
using System.IO;

public class CodeCache : IDisposable {
  public bool fromed = false; //true:ファイルからの作成, false:ソースコードからの作成
  public DateTime fromDate;
  public CodeBuilder builder;

  //ファイルからの作成
  public string fileName = ""; //filePath
  public CodeCache(string newFileName, CodeBuilder newBuilder) {
    this.fileName = newFileName;
    this.fromed = true;
    this.fromDate = File.GetLastWriteTime(this.fileName);
    this.source = "";
    this.builder = newBuilder;
  }

  //ソースコードからの作成
  public string source = "";
  public CodeCache(string newFileName, string newSource, CodeBuilder newBuilder) {
    this.fileName = newFileName;
    this.fromed = false;
    this.fromDate = new DateTime();
    this.source = newSource;
    this.builder = newBuilder;
  }

  public void Dispose() {
    if (this.builder != null) {
      this.builder = null;
    }
  }

  public bool IsChanged() {
    if (!this.fromed) return true;
    DateTime fromDate = File.GetLastWriteTime(this.fileName);
    if (this.fromDate != fromDate) return true;
    return this.isChangedImports();
  }

  public bool IsChanged(string newSource) {
    if (this.fromed) return true;
    if (this.source != newSource) return true;
    return this.isChangedImports();
  }

  /// <summary>
  /// Reads builder, so it must run before Dispose clears it; any changed write time on an imported
  /// source counts as a change.
  /// </summary>
  public bool isChangedImports() {
    foreach (CodeSource source in this.builder.Result.sources) {
      if (!source.imported) continue;
      if (source.importDate != File.GetLastWriteTime(source.fileName)) {
        return true;
      }
    }
    return false;
  }
}
