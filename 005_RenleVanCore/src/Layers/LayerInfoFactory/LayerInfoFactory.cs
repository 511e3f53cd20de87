/*
 * Keeps a static registry of layer-info factories keyed by FactoryKey, which the static
 * constructor fills with the DXF and GDB factories. Callers ask the registry whether any factory
 * recognises a path, or collect layer infos from every factory into one list.
 */
using System.Collections.Generic;
using System.IO;

namespace RenleVan.Core.Layers.LayerInfoFactory
{
    public class LayerInfoFactory
    {
        public static Dictionary<string, IVSLayerInfoFactory> Factories;
        public static IEnumerable<IVSLayerInfoFactory> AllFactories { get { return Factories.Values; } }

        public static void RegisterFactory(IVSLayerInfoFactory fact)
        {
            // Dictionary.Add throws ArgumentException if a factory with the same key is already
            // registered.
            Factories.Add(fact.FactoryKey, fact);
        }

        static LayerInfoFactory()
        {
            Factories = new Dictionary<string, IVSLayerInfoFactory>();
            RegisterFactory(new DXFLayerInfoFactory());
            RegisterFactory(new GDBLayerInfoFactory());
        }

        public static bool IsDatabase(string path)
        {
            foreach (var fact in AllFactories)
            {
                string key = fact.IsDatabase(path);
                // The first factory that returns a non-null key ends the search. If no factory
                // returns a key, the result is false.
                if (key != null) return true;
            }
            return false;
        }

        public static List<IVSLayerInfo> EnumerateDatabase(string path)
        {
            List<IVSLayerInfo> res = new System.Collections.Generic.List<IVSLayerInfo>();

            List<string> files = new List<string>();
            // For a directory, only its top-level files are listed. For any other path the list
            // stays empty. Every factory then appends to the same result list, so the output
            // combines the layers from all factories that matched.
            if (Directory.Exists(path))
            {
                files.AddRange(Directory.GetFiles(path));
            }
            foreach (var fact in AllFactories)
            {
                fact.EnumerateDatabase(path, files, res);
            }
            return res;
        }
    }
}
