/*
 * Disposable raster layer with a settable transparency and a text summary from GetInfo.
 */
using System;
using SharpMap.Layers;

namespace RenleVan.Core.Layers
{
    public interface IVSRasterLayer : IVSLayer, IDisposable
    {
        float Transparency { get; set; }
        string GetInfo();
    }
}
