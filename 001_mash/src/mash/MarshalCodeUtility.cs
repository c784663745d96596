/*
 * Works like CodeUtility but compiles each script inside its own AppDomain through
 * MarshalCodeProxy, so a rebuild or cache removal can unload the old assemblies by unloading the
 * domain. The full Execute overload checks the static cache, builds a new proxy and configures its
 * remote builder when needed, then invokes the static method there. It can send the script's
 * console output to caller-supplied writers. A succeeded flag ties the new domain's life to the
 * cache: once the entry is stored it owns the proxy, and before that any failure unloads the
 * domain.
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
	public class MarshalCodeUtility
	{
		/// <summary>
		/// Keyed by full path; each entry owns one domain, so disposing an entry unloads it.
		/// </summary>
		static Dictionary<string, MarshalCodeCache> _caches = new Dictionary<string, MarshalCodeCache>();
		
		public static void ClearCache()
		{
            foreach (MarshalCodeCache cache in MarshalCodeUtility._caches.Values) {
                cache.Dispose();
            }
            MarshalCodeUtility._caches.Clear();
		}
		
		/// <summary>
		/// Normalizes the name like Execute so the same script name finds the same key.
		/// </summary>
		public static void RemoveCache(string fileName)
		{
            try {
                fileName = Path.GetFullPath(fileName);
            } catch {}
            
            if (MarshalCodeUtility._caches.ContainsKey(fileName)) {
                MarshalCodeUtility._caches[fileName].Dispose();
                MarshalCodeUtility._caches.Remove(fileName);
            }
		}
		
		public static Object Execute(string fileName)
		{
			return Execute(fileName, "", null, CodeTypes.Auto, "", "", null, null, null, null);
		}
		public static Object Execute(string fileName, string source)
		{
			return Execute(fileName, source, null, CodeTypes.Auto, "", "", null, null, null, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies)
		{
			return Execute(fileName, source, referenceAssemblies, CodeTypes.Auto, "", "", null, null, null, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType)
		{
			return Execute(fileName, source, referenceAssemblies, codeType, "", "", null, null, null, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className)
		{
			return Execute(fileName, source, referenceAssemblies, codeType, className, "", null, null, null, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName)
		{
			return Execute(fileName, source, referenceAssemblies, codeType, className, methodName, null, null, null, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName, Object[] methodArgs)
		{
			return Execute(fileName, source, referenceAssemblies, codeType, className, methodName, methodArgs, null, null, null);
		}
		/// <summary>
		/// twOut and twError are TextWriters, which derive from MarshalByRefObject, so the script's
		/// domain writes back into the caller's writers.
		/// </summary>
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName, Object[] methodArgs, TextWriter twOut, TextWriter twError)
		{
			return Execute(fileName, source, referenceAssemblies, codeType, className, methodName, methodArgs, twOut, twError, null);
		}
		public static Object Execute(string fileName, string source, string[] referenceAssemblies, CodeTypes codeType, string className, string methodName, Object[] methodArgs, TextWriter twOut, TextWriter twError, Dictionary<string, string> providerOptions)
		{
            try {
                fileName = Path.GetFullPath(fileName);
            } catch {}

            string currentDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(fileName);

			Object result = null;

			MarshalCodeProxy proxy = null;
			bool succeeded = false;
			
			try {
                MarshalCodeCache cache = MarshalCodeUtility._caches.ContainsKey(fileName) ? MarshalCodeUtility._caches[fileName] : null;
                // Same reuse rule as CodeUtility: text is compared when source is given, file
                // write times otherwise, and an entry built in the other mode counts as changed.
                if (cache == null || (source != "" ? cache.IsChanged(source) : cache.IsChanged())) {
                    if (cache != null) {
                        MarshalCodeUtility._caches.Remove(fileName);
                        cache.Dispose();
                        cache = null;
                    }
                    
                    bool fromed = false;
                    if (source == "") {
                        if (!File.Exists(fileName)) {
                            throw new Exception("ファイル " + Path.GetFileName(fileName) + " は見つかりませんでした。");
                        }
                        
                        source = File.ReadAllText(fileName);
                        fromed = true;
                    }
                    
                    // The domain name is the file name plus "Domain", e.g. Hello.cs gives
                    // HelloDomain. The proxy is not cached yet, so the finally block disposes it
                    // if a later step throws.
                    proxy = new MarshalCodeProxy(Path.GetFileNameWithoutExtension(fileName) + "Domain");
                    

                    MarshalCodeBuilder builder = proxy.Builder;
                    if (builder == null) {
                        throw new Exception("ファイル " + Path.GetFileName(fileName) + " のコンパイルに失敗しました。");
                    }
                    builder.Type = codeType;

                    if (referenceAssemblies != null) {
                        foreach (string referenceAssembly in referenceAssemblies) {
                            // Reference assemblies go through a method call because the list
                            // returned by the ReferenceAssemblies getter would be a copy in this
                            // domain.
                            builder.AddReferenceAssembly(referenceAssembly);
                        }
                    }
                    
                    if (providerOptions != null) {
                        foreach (string name in providerOptions.Keys) {
                            builder.SetProviderOption(name, providerOptions[name]);
                        }
                    }

                    // Parse and Build run in the script's domain; errors come back in Result and
                    // are thrown here as CodeException, leaving nothing cached.
                    builder.Parse(fileName, source);
                    if (builder.Result.Failed) {
                        throw new CodeException(builder.Result.errors);
                    }

                    builder.Build();
                    if (builder.Result.Failed) {
                        throw new CodeException(builder.Result.errors);
                    }

                    cache = fromed ? new MarshalCodeCache(fileName, proxy) : new MarshalCodeCache(fileName, source, proxy);
                    MarshalCodeUtility._caches[fileName] = cache;
                    // From here the cache entry owns the proxy, so the finally block must not
                    // unload its domain.
                    succeeded = true;
                } else {
                    // A reused entry already owns its proxy, and proxy is still null here.
                    succeeded = true;
                }
				
				if (className == "") {
					className = Path.GetFileNameWithoutExtension(fileName);
				}
				
				if (methodName == "") {
					methodName = "Main";
				}

                // An exception from the script after this point leaves the cached domain loaded
                // for the next call.
                result = cache.proxy.Builder.InvokeStatic(className, methodName, methodArgs, twOut, twError);
			} catch (TargetInvocationException ex) {
				throw ex.InnerException;
			} catch (Exception ex) {
				throw ex;
			} finally {
				if (!succeeded && proxy != null) {
					proxy.Dispose();
					proxy = null;
				}
				
                Environment.CurrentDirectory = currentDirectory;
			}
			
			return result;
		}
	}
}
