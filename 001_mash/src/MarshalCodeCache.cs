/*
 * Records whether a compiled script came from its file or from given text, and owns the
 * MarshalCodeProxy that holds the build. The IsChanged methods decide whether the build can be
 * reused, and Dispose unloads the proxy's domain.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.JScript.Vsa;

public class MarshalCodeCache : IDisposable
{
    public string fileName = "";
    /// <summary>
    /// True when built from the file on disk; fromDate then holds its last write time, otherwise
    /// source holds the text.
    /// </summary>
    public bool fromed;
    public DateTime fromDate;
    public string source = "";
    public MarshalCodeProxy proxy;

    public MarshalCodeCache(string newFileName, MarshalCodeProxy newProxy)
    {
        this.fileName = newFileName;
        this.fromed = true;
        this.fromDate = File.GetLastWriteTime(this.fileName);
        this.source = "";
        this.proxy = newProxy;
    }

    public MarshalCodeCache(string newFileName, string newSource, MarshalCodeProxy newProxy)
    {
        this.fileName = newFileName;
        this.fromed = false;
        this.fromDate = new DateTime();
        this.source = newSource;
        this.proxy = newProxy;
    }

    public void Dispose()
    {
        if (this.proxy != null) {
            this.proxy.Dispose();
            this.proxy = null;
        }
    }

    public bool IsChanged()
    {
		// An entry built from given text never counts as current for a file-based call, so
		// switching modes forces a rebuild.
		if (!this.fromed) {
			return true;
		}

        DateTime lastWriteTime = File.GetLastWriteTime(this.fileName);
        if (this.fromDate != lastWriteTime) {
            return true;
        }

        return isChangedImports();
    }

    public bool IsChanged(string newSource)
    {
		if (this.fromed) {
			return true;
		}

        if (this.source != newSource) {
            return true;
        }

		return isChangedImports();
    }
    
    public bool isChangedImports()
    {
        // An imported file whose write time differs from the recorded one marks the build stale.
        foreach (CodeSource source in this.proxy.Builder.Result.sources) {
            if (source.imported && source.importDate != File.GetLastWriteTime(source.fileName)) {
                return true;
            }
        }

        return false;
    }
}
