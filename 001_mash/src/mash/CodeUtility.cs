/*
 * Compiles and runs a script in the current AppDomain, keeping one compiled build per full file
 * path in a static cache so that unchanged scripts are not recompiled. Every Execute overload
 * fills in defaults and calls the full one. The full overload checks the cache, rebuilds through a
 * CodeBuilder when needed, then calls a static method of the result. The current directory is
 * switched to the script's folder for the whole run and restored afterwards. ClearCache and
 * RemoveCache dispose entries and normalize names the same way as Execute so that keys match.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.JScript.Vsa;

namespace mash
{
    public class CodeUtility
    {
        /// <summary>
        /// Keys are full paths as produced by Path.GetFullPath, or the name as given when that call
        /// fails.
        /// </summary>
        static Dictionary<string, CodeCache> _caches = new Dictionary<string, CodeCache>();

        public static void ClearCache()
        {
            foreach (CodeCache cache in CodeUtility._caches.Values) {
                cache.Dispose();
            }
            CodeUtility._caches.Clear();
        }

        public static void RemoveCache(string fileName)
        {
            try {
                fileName = Path.GetFullPath(fileName);
            } catch {}

            if (CodeUtility._caches.ContainsKey(fileName)) {
                CodeUtility._caches[fileName].Dispose();
                CodeUtility._caches.Remove(fileName);
            }
        }

        /// <summary>
        /// In the shorter overloads, empty strings and nulls tell the full overload to use its
        /// default: Auto type, the file's name as the class, and Main as the method.
        /// </summary>
        public static Object Execute(string fileName)
        {
            return Execute(fileName, "", null, CodeTypes.Auto, "", "", null, null);
        }

        public static Object Execute(string fileName, string source)
        {
            return Execute(fileName, source, null, CodeTypes.Auto, "", "", null, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies)
        {
            return Execute(fileName, source, referenceAssemblies, CodeTypes.Auto, "", "", null, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType)
        {
            return Execute(fileName, source, referenceAssemblies, codeType, "", "", null, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className)
        {
            return Execute(fileName, source, referenceAssemblies, codeType, className, "", null, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName)
        {
            return Execute(fileName, source, referenceAssemblies, codeType, className, methodName, null, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName, Object[] methodArgs)
        {
            return Execute(fileName, source, referenceAssemblies, codeType, className, methodName, methodArgs, null);
        }

        public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName, Object[] methodArgs, Dictionary<string, string> providerOptions)
        {
            try {
                fileName = Path.GetFullPath(fileName);
            } catch {}

            string currentDirectory = Environment.CurrentDirectory;
            // Relative paths used during parse, build and the call resolve against the script's
            // folder, e.g. C:\s\Hello.cs runs with C:\s as the current directory.
            Environment.CurrentDirectory = Path.GetDirectoryName(fileName);

            Object result = null;

            try {
                CodeCache cache = CodeUtility._caches.ContainsKey(fileName) ? CodeUtility._caches[fileName] : null;
                // When source text is given, the cache compares text; otherwise it compares the
                // file. An entry built in the other mode also counts as changed.
                if (cache == null || (source != "" ? cache.IsChanged(source) : cache.IsChanged())) {
                    // The stale entry is removed and disposed before rebuilding, so a failed
                    // rebuild leaves no entry and the next call tries again.
                    if (cache != null) {
                        CodeUtility._caches.Remove(fileName);
                        cache.Dispose();
                        cache = null;
                    }

                    bool fromed = false;
                    // An empty source means the file is read, and fromed then selects the
                    // file-based cache entry that tracks the write time.
                    if (source == "") {
                        if (!File.Exists(fileName)) {
                            throw new Exception("ファイル " + Path.GetFileName(fileName) + " は見つかりませんでした。");
                        }

                        source = File.ReadAllText(fileName);
                        fromed = true;
                    }

                    CodeBuilder builder = new CodeBuilder();
                    builder.Type = codeType;

                    if (referenceAssemblies != null) {
                        foreach (string referenceAssembly in referenceAssemblies) {
                            builder.ReferenceAssemblies.Add(referenceAssembly);
                        }
                    }

                    if (providerOptions != null) {
                        foreach (string name in providerOptions.Keys) {
                            builder.ProviderOptions[name] = providerOptions[name];
                        }
                    }

                    // Parse and Build failures each throw CodeException with the builder's errors
                    // before anything is cached.
                    builder.Parse(fileName, source);
                    if (builder.Result.Failed) {
                        throw new CodeException(builder.Result.errors);
                    }

                    builder.Build();
                    if (builder.Result.Failed) {
                        throw new CodeException(builder.Result.errors);
                    }

                    cache = fromed ? new CodeCache(fileName, builder) : new CodeCache(fileName, source, builder);
                    CodeUtility._caches[fileName] = cache;
                }

                // For C:\s\Hello.cs with no class or method given, this calls Hello.Main.
                if (className == "") {
                    className = Path.GetFileNameWithoutExtension(fileName);
                }

                if (methodName == "") {
                    methodName = "Main";
                }

                result = cache.builder.InvokeStatic(className, methodName, methodArgs);
            } catch (TargetInvocationException ex) {
                throw ex.InnerException;
            } catch (Exception ex) {
                throw ex;
            } finally {
                Environment.CurrentDirectory = currentDirectory;
            }

            return result;
        }
    }
}
