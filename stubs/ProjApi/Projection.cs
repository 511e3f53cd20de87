// Replacement for the proj.4 .NET wrapper ProjApi, written from this project's calls: Projection (a CRS from a proj.4 string) and Transform, over PROJ 9.
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ProjApi
{
    /// <summary>
    /// A coordinate reference system given by a proj.4 definition ("+proj=... +ellps=...",
    /// "+init=epsg:NNNN", or anything else PROJ accepts such as "EPSG:NNNN").
    /// Transform takes and returns geographic coordinates in degrees, longitude in x and latitude
    /// in y (FrmMapa hands it the GPS longitude and latitude in degrees), and projected
    /// coordinates in the CRS's own units, easting in x and northing in y.
    /// </summary>
    public class Projection : IDisposable
    {
        private static readonly Regex InitEpsg = new Regex(
            @"^\+init=epsg:(\d+)(\s+\+no_defs)?(\s+\+type=crs)?$", RegexOptions.IgnoreCase);

        private readonly string definition;
        private IntPtr context;
        private IntPtr crs;
        private Projection lastTarget;
        private IntPtr lastOperation;

        public Projection(string definition)
        {
            if (string.IsNullOrEmpty(definition) || definition.Trim().Length == 0)
            {
                throw new ArgumentException("Empty projection definition", "definition");
            }
            string text = definition.Trim();
            context = NativeMethods.proj_context_create();
            if (context == IntPtr.Zero)
            {
                throw new InvalidOperationException("PROJ: could not create a context");
            }
            // Errors are reported by the exceptions below, not printed by PROJ.
            NativeMethods.proj_log_level(context, NativeMethods.PJ_LOG_NONE);

            // PROJ 9 has no "epsg" init file: "+init=epsg:NNNN" alone becomes the database entry,
            // and other +init uses are left to PROJ's proj.4 init rules.
            Match epsg = InitEpsg.Match(text);
            if (epsg.Success)
            {
                text = "EPSG:" + epsg.Groups[1].Value;
            }
            else if (text.IndexOf("+init=", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                NativeMethods.proj_context_use_proj4_init_rules(context, 1);
            }
            // A proj string without +type=crs is read by PROJ as an operation, not a CRS.
            if (text.StartsWith("+") && text.IndexOf("+type=crs", StringComparison.OrdinalIgnoreCase) < 0)
            {
                text += " +type=crs";
            }

            crs = NativeMethods.proj_create(context, text);
            if (crs == IntPtr.Zero || NativeMethods.proj_is_crs(crs) == 0)
            {
                string error = NativeMethods.ErrorText(context, NativeMethods.proj_context_errno(context));
                Dispose();
                throw new ArgumentException("PROJ cannot read the definition '" + definition + "': " + error, "definition");
            }

            IntPtr expanded = NativeMethods.proj_as_proj_string(context, crs, NativeMethods.PJ_PROJ_4, IntPtr.Zero);
            this.definition = expanded == IntPtr.Zero ? definition : Marshal.PtrToStringAnsi(expanded).Replace(" +type=crs", "");
        }

        ~Projection()
        {
            Release();
        }

        /// <summary>
        /// The definition as PROJ understood it, as a proj.4 string (the given text when PROJ
        /// cannot write this CRS as one).
        /// </summary>
        public string Definition
        {
            get { return definition; }
        }

        /// <summary>
        /// Transforms the points (x[i], y[i]) in place from this system to dst. Geographic
        /// coordinates are in degrees (x longitude, y latitude). Throws when a point cannot be
        /// transformed.
        /// </summary>
        public void Transform(Projection dst, double[] x, double[] y)
        {
            if (dst == null)
            {
                throw new ArgumentNullException("dst");
            }
            if (x == null || y == null)
            {
                throw new ArgumentNullException(x == null ? "x" : "y");
            }
            if (x.Length != y.Length)
            {
                throw new ArgumentException("x and y must have the same length");
            }
            if (x.Length == 0)
            {
                return;
            }

            IntPtr operation = OperationTo(dst);
            var step = new IntPtr(sizeof(double));
            var count = new IntPtr(x.Length);
            NativeMethods.proj_errno_reset(operation);
            NativeMethods.proj_trans_generic(operation, NativeMethods.PJ_FWD,
                x, step, count, y, step, count,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            int error = NativeMethods.proj_errno(operation);
            for (int i = 0; i < x.Length; i++)
            {
                if (double.IsInfinity(x[i]) || double.IsInfinity(y[i]) || double.IsNaN(x[i]) || double.IsNaN(y[i]))
                {
                    throw new InvalidOperationException("PROJ could not transform point " + i + " from '" + definition
                        + "' to '" + dst.definition + "': " + NativeMethods.ErrorText(context, error));
                }
            }
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        // The operation to dst is made once and kept while dst stays the target. Axis order is
        // normalised so geographic systems take longitude first, in degrees.
        private IntPtr OperationTo(Projection dst)
        {
            if (crs == IntPtr.Zero || dst.crs == IntPtr.Zero)
            {
                throw new ObjectDisposedException("Projection");
            }
            if (lastOperation != IntPtr.Zero && ReferenceEquals(lastTarget, dst))
            {
                return lastOperation;
            }
            DestroyOperation();
            IntPtr operation = NativeMethods.proj_create_crs_to_crs_from_pj(context, crs, dst.crs, IntPtr.Zero, IntPtr.Zero);
            if (operation == IntPtr.Zero)
            {
                throw new InvalidOperationException("PROJ found no transformation from '" + definition + "' to '"
                    + dst.definition + "': " + NativeMethods.ErrorText(context, NativeMethods.proj_context_errno(context)));
            }
            IntPtr normalized = NativeMethods.proj_normalize_for_visualization(context, operation);
            NativeMethods.proj_destroy(operation);
            if (normalized == IntPtr.Zero)
            {
                throw new InvalidOperationException("PROJ could not normalise the axis order: "
                    + NativeMethods.ErrorText(context, NativeMethods.proj_context_errno(context)));
            }
            lastOperation = normalized;
            lastTarget = dst;
            return lastOperation;
        }

        private void DestroyOperation()
        {
            if (lastOperation != IntPtr.Zero)
            {
                NativeMethods.proj_destroy(lastOperation);
                lastOperation = IntPtr.Zero;
            }
            lastTarget = null;
        }

        private void Release()
        {
            DestroyOperation();
            if (crs != IntPtr.Zero)
            {
                NativeMethods.proj_destroy(crs);
                crs = IntPtr.Zero;
            }
            if (context != IntPtr.Zero)
            {
                NativeMethods.proj_context_destroy(context);
                context = IntPtr.Zero;
            }
        }
    }
}
