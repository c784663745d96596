/*
 * Wraps a CodeBuilder in a MarshalByRefObject so it can live in another AppDomain and be driven
 * through a remoting proxy. Every member forwards to the one wrapped builder, which holds all the
 * state. Callers set the type, references and options, then call Parse, Build and InvokeStatic in
 * that order. The lease is sponsored so the remote object stays connected between calls.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Runtime.Remoting.Lifetime;
using Microsoft.JScript.Vsa;

public class MarshalCodeBuilder : MarshalByRefObject
{
    CodeBuilder _codeBuilder = new CodeBuilder();

    public MarshalCodeBuilder() : base()
    {
    }

    public MarshalCodeBuilder(mash.CodeTypes codeType) : base()
    {
        this._codeBuilder.Type = codeType;
    }

    /// <summary>
    /// List&lt;string&gt; is serializable, so a caller in another domain gets a copy from this
    /// getter and its changes are lost; AddReferenceAssembly and ClearReferenceAssembly change the
    /// builder's own list.
    /// </summary>
    public List<string> ReferenceAssemblies
    {
        get { return this._codeBuilder.ReferenceAssemblies; }
    }

    public Dictionary<string, string> ProviderOptions
    {
        get { return this._codeBuilder.ProviderOptions; }
    }

    public mash.CodeTypes Type
    {
        get { return this._codeBuilder.Type; }
        set { this._codeBuilder.Type = value; }
    }

    public Assembly Assembly
    {
        get { return this._codeBuilder.Assembly; }
    }

    public CodeResult Result
    {
        get { return this._codeBuilder.Result; }
    }

    /// <summary>
    /// Console is static, so this reads and replaces the writer of the domain the wrapper runs in,
    /// not the caller's.
    /// </summary>
    public TextWriter ConsoleOut
    {
        get { return Console.Out; }
        set { Console.SetOut(value); }
    }

    public TextWriter ConsoleError
    {
        get { return Console.Error; }
        set { Console.SetError(value); }
    }

    public void ClearReferenceAssembly()
    {
        this._codeBuilder.ReferenceAssemblies.Clear();
    }

    public void AddReferenceAssembly(string referenceAssembly)
    {
        this._codeBuilder.ReferenceAssemblies.Add(referenceAssembly);
    }

    /// <summary>
    /// ProviderOptions reaches another domain as a copy, so options are set through this call.
    /// </summary>
    public void SetProviderOption(string name, string value)
    {
        this._codeBuilder.ProviderOptions[name] = value;
    }

    public bool Parse(string fileName)
    {
        return this._codeBuilder.Parse(fileName);
    }

    public bool Parse(string fileName, string source)
    {
        return this._codeBuilder.Parse(fileName, source);
    }

    public bool Build()
    {
        return this._codeBuilder.Build();
    }

    public object InvokeStatic(string className, string methodName, object[] parameters, TextWriter twOut, TextWriter twError)
    {
        Object result = null;

        // Writers are saved and replaced only when a replacement is given, and the finally block
        // restores only what was saved, so a null argument leaves that stream alone.
        TextWriter prevTwOut = null;
        TextWriter prevTwError = null;

        try {
            if (twOut != null) {
                prevTwOut = Console.Out;
                Console.SetOut(twOut);
            }

            if (twError != null) {
                prevTwError = Console.Error;
                Console.SetError(twError);
            }

            result = this._codeBuilder.InvokeStatic(className, methodName, parameters);
        } catch (TargetInvocationException ex) {
            throw ex;
        } catch (Exception ex) {
            throw ex;
        } finally {
            if (prevTwError != null) {
                Console.SetError(prevTwError);
                prevTwError = null;
            }

            if (prevTwOut != null) {
                Console.SetOut(prevTwOut);
                prevTwOut = null;
            }
        }

        return result;
    }

    /// <summary>
    /// Registers a sponsor once, while the lease is still in its initial state; when the lease runs
    /// out, the sponsor is asked to renew it.
    /// </summary>
    public override object InitializeLifetimeService()
    {
        ILease lease = (ILease) base.InitializeLifetimeService();
        if (lease.CurrentState == LeaseState.Initial) {
            lease.Register(new MarshalCodeBuilderLeaseSponsor());
        }
        return lease;
    }
}

public class MarshalCodeBuilderLeaseSponsor : MarshalByRefObject, ISponsor
{
    public MarshalCodeBuilderLeaseSponsor() : base()
    {
    }

    /// <summary>
    /// Renews by the initial lease time each time, e.g. five more minutes for a default lease.
    /// </summary>
    public TimeSpan Renewal(ILease lease)
    {
        return lease.InitialLeaseTime;
    }
}
