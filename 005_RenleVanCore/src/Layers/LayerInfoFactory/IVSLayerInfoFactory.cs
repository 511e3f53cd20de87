using System.Collections.Generic;

namespace RenleVan.Core.Layers.LayerInfoFactory
{
    /// <summary>
    /// Recognizes databases by path and lists the layers inside them.
    /// </summary>
    public interface IVSLayerInfoFactory
    {
        /// <summary>
        /// key to this IVSLayerInfoFactory
        /// </summary>
        string FactoryKey { get; }

        /// <summary>
        /// Verifica se o path pode pertencer a este IVSLayerInfoFactory
        /// </summary>
        /// <param name="path"></param>
        /// <returns> Nome da BD</returns>
        string IsDatabase(string path);


        /// <summary>
        /// Devolve informação de cada layer dentro da BD
        /// </summary>
        /// <param name="path"></param>
        /// <param name="files"></param>
        /// <param name="result"></param>
        void EnumerateDatabase(string path, List<string> files, List<IVSLayerInfo> result);
    }
}
