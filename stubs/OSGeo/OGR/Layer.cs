// Replacement for the GDAL/OGR C# bindings, written from this project's calls: Layer (reading, filtering and writing the features of one layer).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>A layer; it belongs to its DataSource and is valid while that is open.</summary>
    public class Layer : IDisposable, INativeOwner
    {
        IntPtr handle;
        readonly DataSource owner;

        internal Layer(IntPtr handle, DataSource owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        internal bool Alive
        {
            get { return handle != IntPtr.Zero && ((INativeOwner)owner).Alive; }
        }

        bool INativeOwner.Alive
        {
            get { return Alive; }
        }

        internal HandleRef Ref
        {
            get
            {
                if (!Alive)
                {
                    throw new ObjectDisposedException("Layer");
                }
                return new HandleRef(this, handle);
            }
        }

        public string GetName()
        {
            return Native.FromUtf8(Native.OGR_L_GetName(Ref));
        }

        public wkbGeometryType GetGeomType()
        {
            return (wkbGeometryType)Native.OGR_L_GetGeomType(Ref);
        }

        /// <summary>Number of features (honouring the filters); -1 when unknown and force is 0.</summary>
        public long GetFeatureCount(int force)
        {
            return Native.OGR_L_GetFeatureCount(Ref, force);
        }

        /// <summary>Fills extent; returns 0 on success.</summary>
        public int GetExtent(Envelope extent, int force)
        {
            double[] e = new double[4];
            int err = Native.OGR_L_GetExtent(Ref, e, force);
            if (err == 0 && extent != null)
            {
                extent.Set(e);
            }
            return err;
        }

        public void ResetReading()
        {
            Native.OGR_L_ResetReading(Ref);
        }

        /// <summary>The next feature (owned by the caller: Dispose it), or null at the end.</summary>
        public Feature GetNextFeature()
        {
            IntPtr h = Native.OGR_L_GetNextFeature(Ref);
            return h == IntPtr.Zero ? null : new Feature(h);
        }

        /// <summary>The feature with this FID (owned by the caller), or null.</summary>
        public Feature GetFeature(long fid)
        {
            IntPtr h = Native.OGR_L_GetFeature(Ref, fid);
            return h == IntPtr.Zero ? null : new Feature(h);
        }

        public void SetSpatialFilterRect(double minX, double minY, double maxX, double maxY)
        {
            Native.OGR_L_SetSpatialFilterRect(Ref, minX, minY, maxX, maxY);
        }

        /// <summary>Filters by a geometry (copied); null removes the spatial filter.</summary>
        public void SetSpatialFilter(Geometry filter)
        {
            HandleRef g = filter == null ? new HandleRef(null, IntPtr.Zero) : filter.Ref;
            Native.OGR_L_SetSpatialFilter(Ref, g);
            GC.KeepAlive(filter);
        }

        /// <summary>Sets an OGR SQL WHERE filter (null removes it); 0 on success.</summary>
        public int SetAttributeFilter(string filter)
        {
            return Native.OGR_L_SetAttributeFilter(Ref, Native.Utf8(string.IsNullOrEmpty(filter) ? null : filter));
        }

        /// <summary>The layer's schema (belongs to the layer).</summary>
        public FeatureDefn GetLayerDefn()
        {
            IntPtr h = Native.OGR_L_GetLayerDefn(Ref);
            return h == IntPtr.Zero ? null : new FeatureDefn(h, this);
        }

        /// <summary>A copy of the layer's spatial reference, or null when it has none.</summary>
        public OSGeo.OSR.SpatialReference GetSpatialRef()
        {
            IntPtr h = Native.OGR_L_GetSpatialRef(Ref);
            if (h == IntPtr.Zero)
            {
                return null;
            }
            IntPtr copy = Native.OSRClone(h);
            return copy == IntPtr.Zero ? null : new OSGeo.OSR.SpatialReference(copy);
        }

        /// <summary>Adds a field (copied from field); 0 on success.</summary>
        public int CreateField(FieldDefn field, int approxOK)
        {
            int err = Native.OGR_L_CreateField(Ref, field.Ref, approxOK);
            GC.KeepAlive(field);
            return err;
        }

        /// <summary>Writes a new feature (copied; the caller keeps feature); 0 on success.</summary>
        public int CreateFeature(Feature feature)
        {
            int err = Native.OGR_L_CreateFeature(Ref, feature.Ref);
            GC.KeepAlive(feature);
            return err;
        }

        /// <summary>Forgets the handle; the layer itself is freed with its DataSource.</summary>
        public void Dispose()
        {
            handle = IntPtr.Zero;
        }
    }
}
