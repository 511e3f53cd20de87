/*
 * Static entry points that build map layers in three ways: directly by constructor, from a saved
 * project XML element, or from a file path. Project loading picks the layer kind from the element
 * name and usually adds the result to the given table of contents. Duplication writes a layer to
 * XML in memory and loads it back through the same project path. File paths go through a list of
 * file factories that is built on the first file call and tried in order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Xml;
using RenleVan.Base;
using SharpMap.Layers;
using RenleVan.Core.Layers;
using SharpMap.Data.Providers;

namespace RenleVan.Core.Layers.LayerFactory
{

    public class LayerFactory
    {

        /// <summary>
        /// Stays null until the first GetLayerFromFile or IsLayerFromFile call fills it. The order
        /// is the search order, because the first factory that matches wins.
        /// </summary>
        private static List<ILayerFactory> fileFactories;

        public static IVSRasterLayer CreateVSRasterLayer(String layername, string imagefilename, IApplicationUI app)
        {
            return new VSRasterLayer(layername, imagefilename, app);
        }


        public static IVSVectorLayer CreateVSVectorLayer(String layername, IApplicationUI app)
        {
            return new VSVectorLayer(layername, app);
        }

        public static IVSGroupLayer CreateGroupLayer(String layername, IApplicationUI app)
        {
            return new VSGroupLayer(layername, app);
        }


        public static IVSRasterLayer CreateRasterLayer(String layername, IApplicationUI app)
        {
            // The argument is the image path. The layer name is that path's file name without
            // extension, so "maps/ortho.tif" gives the name "ortho".
            return CreateVSRasterLayer(Path.GetFileNameWithoutExtension(layername), layername, app);
        }


        public static IVSRasterLayer CarregaProjectoRaster(XmlNode childnode, IApplicationUI app)
        {
            // A missing attribute becomes an empty string instead of throwing. The name is applied
            // after creation, so it replaces the name taken from the file.
            string nome = childnode.Attributes["Nome"] != null ? childnode.Attributes["Nome"].Value : "";
            string fileName = childnode.Attributes["Filename"] != null ? childnode.Attributes["Filename"].Value : "";
            IVSRasterLayer layer = CreateRasterLayer(fileName, app);
            layer.LayerName = nome;
            layer.CarregaProjecto(childnode, app);
            return layer;
        }


        public static IVSVectorLayer CarregaProjectoVectorLayer(XmlNode childnode, IApplicationUI app, SharpMapTOC sharpMapTOC1)
        {

            // The layer starts with no name, and its own CarregaProjecto fills it in. It goes into
            // the TOC only when that load returns true, but it is returned in either case.
            IVSVectorLayer layer = CreateVSVectorLayer("", app);
            if (layer.CarregaProjecto(childnode, app))
                sharpMapTOC1.AddData(layer, false);

            return layer;
        }

        public static IVSLayer CarregaProjecto(XmlNode childnode, IApplicationUI app, SharpMapTOC sharpMapTOC1)
        {
            // Raster, group and catalog layers are added to the TOC whatever their load does. Any
            // other element name adds nothing and returns null.
            if (childnode.Name == "VSVectorLayer")
            {
                return CarregaProjectoVectorLayer(childnode, app, sharpMapTOC1);
            }
            else if (childnode.Name == "RasterVSLayer")
            {
                IVSRasterLayer layer = CarregaProjectoRaster(childnode, app);
                sharpMapTOC1.AddData(layer, false);
                return layer;
            }
            else if (childnode.Name == "VSGroupLayer")
            {
                IVSLayer layer = CreateGroupLayer("", app);
                layer.CarregaProjecto(childnode, app);
                sharpMapTOC1.AddData(layer, false);
                return layer;
            }
            else if (childnode.Name == "VSCatalogLayer")
            {
                VSCatalogLayer cat = new VSCatalogLayer();
                cat.CarregaProjecto(childnode, app);
                sharpMapTOC1.AddData(cat, false);
                return cat;
            }
            return null;
        }


        public static void DuplicaLayer(IVSLayer lyr, string nome, IApplicationUI app, IFrmMapa mapa)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriter xw = XmlWriter.Create(sb);
            lyr.GravaProjecto(xw);
            // Close flushes the writer, so the builder holds the complete XML before it is parsed.
            xw.Close();

            XmlReader reader = XmlReader.Create(new StringReader(sb.ToString()));
            XmlDocument document = new XmlDocument();
            document.Load(reader);


            // Index 1 skips the XML declaration that XmlWriter writes first by default, which
            // leaves the layer element. Loading adds the copy to the map's TOC, and only after
            // that is it renamed.
            IVSLayer outLayer = CarregaProjecto(document.ChildNodes[1], app, mapa.TOC);
            outLayer.LayerName = nome;



        }

        private static void LoadFileLayerFactories()
        {
            fileFactories = new System.Collections.Generic.List<RenleVan.Core.Layers.LayerFactory.ILayerFactory>();
            fileFactories.Add(new SHPFileLayerFactory());
            fileFactories.Add(new RasterFileLayerFactory());
        }


        public static RenleVan.Core.Layers.IVSLayer GetLayerFromFile(string FileName, RenleVan.Core.IApplicationUI app)
        {
            if (fileFactories == null)
                LoadFileLayerFactories();

            foreach (ILayerFactory factory in fileFactories)
            {
                // A factory returns null when the path is not its kind, so the loop moves on. If
                // no factory matches, the method returns null.
                RenleVan.Core.Layers.IVSLayer aLayer = factory.GetLayer(FileName, app);
                if (aLayer != null)
                    return aLayer;
            }
            return null;
        }

        public static bool IsLayerFromFile(string FileName)
        {
            if (fileFactories == null)
                LoadFileLayerFactories();

            foreach (ILayerFactory factory in fileFactories)
            {
                // Only the path's name is tested; the file itself is never opened.
                if (factory.IsLayer(FileName))
                    return true;
            }
            return false;
        }
    }
}
