/*
 * Creates a new AppDomain and a MarshalCodeBuilder inside it, exposing the builder through a
 * remoting proxy; Dispose unloads the domain, which frees the assemblies compiled and loaded
 * there.
 */
using System;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.JScript.Vsa;
using System.Runtime.Remoting;
using System.Security.Policy;

public class MarshalCodeProxy : IDisposable
{
    private AppDomain _domain;
    private MarshalCodeBuilder _marshalCodeBuilder;

    public MarshalCodeBuilder Builder
    {
        get { return this._marshalCodeBuilder; }
    }

    public MarshalCodeProxy() : this("temporaryDomain")
    {
    }

    public MarshalCodeProxy(string domainName)
    {
        this._domain = AppDomain.CreateDomain(domainName);
        if (this._domain == null) {
            return;
        }

        // Loads this same assembly in the new domain and returns a transparent proxy, so calls on
        // the builder run in that domain.
        this._marshalCodeBuilder = (MarshalCodeBuilder) this._domain.CreateInstanceAndUnwrap(
            Assembly.GetExecutingAssembly().FullName,
            typeof(MarshalCodeBuilder).FullName
        );
    }

    public void Dispose()
    {
        if (this._marshalCodeBuilder != null) {
            this._marshalCodeBuilder = null;
        }

        if (this._domain != null) {
            AppDomain.Unload(this._domain);
            this._domain = null;
        }
    }
}
