/*
 * Pairs a layer with the exception raised for it, stored in internal fields.
 */
using System;
using RenleVan.Core.Layers;

namespace RenleVan
{
    public class ErroAplicacao
    {
        internal IVSLayer lyr;
        internal Exception ex;

        public ErroAplicacao(IVSLayer lyr, Exception ex)
        {
            this.lyr = lyr;
            this.ex = ex;
        }
    }
}
