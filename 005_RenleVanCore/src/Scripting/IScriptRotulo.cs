/*
 * Script initialised with a host whose FuncaoRotulo returns a string for a feature row.
 */
using SharpMap.Data;

namespace RenleVan.Core.Scripting
{
    public interface IScriptRotulo
    {
        void Initialize(IVSHost Host);

        string FuncaoRotulo(FeatureDataRow row);
    }
}
