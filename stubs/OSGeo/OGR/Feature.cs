// Replacement for the GDAL/OGR C# bindings, written from this project's calls: Feature (field values and geometry of one feature).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>
    /// A feature, always owned by this wrapper (new Feature(defn), Layer.GetNextFeature/GetFeature):
    /// Dispose frees it. Layer.CreateFeature copies it.
    /// </summary>
    public class Feature : IDisposable, INativeOwner
    {
        IntPtr handle;

        public Feature(FeatureDefn defn)
        {
            handle = Native.OGR_F_Create(defn.Ref);
            GC.KeepAlive(defn);
            if (handle == IntPtr.Zero)
            {
                throw Native.LastError("OGR_F_Create");
            }
        }

        internal Feature(IntPtr handle)
        {
            this.handle = handle;
        }

        ~Feature()
        {
            Release();
        }

        bool INativeOwner.Alive
        {
            get { return handle != IntPtr.Zero; }
        }

        internal HandleRef Ref
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Feature");
                }
                return new HandleRef(this, handle);
            }
        }

        public long GetFID()
        {
            return Native.OGR_F_GetFID(Ref);
        }

        public int GetFieldCount()
        {
            return Native.OGR_F_GetFieldCount(Ref);
        }

        /// <summary>Index of the named field, or -1.</summary>
        public int GetFieldIndex(string name)
        {
            return Native.OGR_F_GetFieldIndex(Ref, Native.Utf8(name));
        }

        public FieldType GetFieldType(int i)
        {
            IntPtr fld = Native.OGR_F_GetFieldDefnRef(Ref, i);
            if (fld == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException("i", "No field " + i);
            }
            FieldType t = (FieldType)Native.OGR_Fld_GetType(fld);
            GC.KeepAlive(this);
            return t;
        }

        /// <summary>True when the field holds a value that is not null.</summary>
        public bool IsFieldSetAndNotNull(int i)
        {
            return Native.OGR_F_IsFieldSetAndNotNull(Ref, i) != 0;
        }

        public string GetFieldAsString(int i)
        {
            return Native.FromUtf8(Native.OGR_F_GetFieldAsString(Ref, i));
        }

        public int GetFieldAsInteger(int i)
        {
            return Native.OGR_F_GetFieldAsInteger(Ref, i);
        }

        public long GetFieldAsInteger64(int i)
        {
            return Native.OGR_F_GetFieldAsInteger64(Ref, i);
        }

        public double GetFieldAsDouble(int i)
        {
            return Native.OGR_F_GetFieldAsDouble(Ref, i);
        }

        /// <summary>Date/time parts of a date, time or date-time field (all 0 when it has none).</summary>
        public void GetFieldAsDateTime(int i, out int year, out int month, out int day, out int hour, out int minute, out float second, out int tzFlag)
        {
            if (Native.OGR_F_GetFieldAsDateTimeEx(Ref, i, out year, out month, out day, out hour, out minute, out second, out tzFlag) == 0)
            {
                year = month = day = hour = minute = tzFlag = 0;
                second = 0;
            }
        }

        public void SetField(int i, int value)
        {
            Native.OGR_F_SetFieldInteger(Ref, i, value);
        }

        public void SetField(int i, double value)
        {
            Native.OGR_F_SetFieldDouble(Ref, i, value);
        }

        public void SetField(int i, string value)
        {
            Native.OGR_F_SetFieldString(Ref, i, Native.Utf8(value ?? ""));
        }

        /// <summary>The feature's geometry (belongs to the feature; disposing it does nothing), or null.</summary>
        public Geometry GetGeometryRef()
        {
            IntPtr h = Native.OGR_F_GetGeometryRef(Ref);
            return h == IntPtr.Zero ? null : new Geometry(h, this);
        }

        /// <summary>Stores a copy of geom (null removes the geometry); 0 on success.</summary>
        public int SetGeometry(Geometry geom)
        {
            HandleRef g = geom == null ? new HandleRef(null, IntPtr.Zero) : geom.Ref;
            int err = Native.OGR_F_SetGeometry(Ref, g);
            GC.KeepAlive(geom);
            return err;
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        void Release()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr h = handle;
                handle = IntPtr.Zero;
                Native.OGR_F_Destroy(h);
            }
        }
    }
}
