// Replacement for the GDAL/OGR C# bindings, written from this project's calls: FeatureDefn and FieldDefn (layer schema and field definitions).
using System;
using System.Runtime.InteropServices;

namespace OSGeo.OGR
{
    /// <summary>A layer's schema; it belongs to the layer.</summary>
    public class FeatureDefn : INativeOwner
    {
        readonly IntPtr handle;
        readonly INativeOwner owner;

        internal FeatureDefn(IntPtr handle, INativeOwner owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        bool INativeOwner.Alive
        {
            get { return owner == null || owner.Alive; }
        }

        internal HandleRef Ref
        {
            get
            {
                // Using the schema after its owner chain is disposed throws
                // ObjectDisposedException here; the SWIG-generated GDAL bindings make no such
                // check.
                if (owner != null && !owner.Alive)
                {
                    throw new ObjectDisposedException("FeatureDefn");
                }
                return new HandleRef(this, handle);
            }
        }

        public int GetFieldCount()
        {
            return Native.OGR_FD_GetFieldCount(Ref);
        }

        /// <summary>The i-th field definition (belongs to this schema).</summary>
        public FieldDefn GetFieldDefn(int i)
        {
            IntPtr h = Native.OGR_FD_GetFieldDefn(Ref, i);
            if (h == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException("i", "No field " + i);
            }
            return new FieldDefn(h, this);
        }
    }

    /// <summary>A field definition: created by the caller (owned) or read from a schema (borrowed).</summary>
    public class FieldDefn : IDisposable
    {
        IntPtr handle;
        readonly bool owned;
        readonly INativeOwner owner;

        public FieldDefn(string name, FieldType type)
        {
            handle = Native.OGR_Fld_Create(Native.Utf8(name), (int)type);
            if (handle == IntPtr.Zero)
            {
                throw Native.LastError("OGR_Fld_Create");
            }
            owned = true;
        }

        internal FieldDefn(IntPtr handle, INativeOwner owner)
        {
            this.handle = handle;
            this.owner = owner;
        }

        ~FieldDefn()
        {
            Release();
        }

        internal HandleRef Ref
        {
            get
            {
                if (handle == IntPtr.Zero || (owner != null && !owner.Alive))
                {
                    throw new ObjectDisposedException("FieldDefn");
                }
                return new HandleRef(this, handle);
            }
        }

        public string GetName()
        {
            return Native.FromUtf8(Native.OGR_Fld_GetNameRef(Ref));
        }

        public FieldType GetFieldType()
        {
            return (FieldType)Native.OGR_Fld_GetType(Ref);
        }

        public void SetWidth(int width)
        {
            Native.OGR_Fld_SetWidth(Ref, width);
        }

        public void SetPrecision(int precision)
        {
            Native.OGR_Fld_SetPrecision(Ref, precision);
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
                if (owned)
                {
                    Native.OGR_Fld_Destroy(h);
                }
            }
        }
    }
}
