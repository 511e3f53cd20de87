/*
 * Script initialised with a host whose FuncaoQuery returns a bool for a feature row.
 */
using SharpMap.Geometries;
using SharpMap.Data;

namespace RenleVan.Core.Scripting
{
    public interface IScriptQuery
    {
        void Initialize(IVSHost Host);

        bool FuncaoQuery(FeatureDataRow row);
    }
}
