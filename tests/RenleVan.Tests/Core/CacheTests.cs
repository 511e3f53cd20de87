/*
 * Checks two things: the feature cache the providers use, and the selection payload put on the
 * clipboard. The cache is a capacity-bounded least-recently-used map that also keeps a list of
 * edited items. The payload is serialised and read back with BinaryFormatter, as the clipboard
 * stores it. So only what survives serialisation is asserted: OIDs, attributes, geometry, field
 * names and geometry type.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using OSGeo.OGR;
using RenleVan.Core;
using RenleVan.Core.Layers;
using SharpMap.Geometries;
using Xunit;
using Status = RenleVan.Core.Layers.FeatureCacheItem.OperacaoEdicao;

namespace RenleVan.Tests.Core
{
    /// <summary>The providers' feature cache and the selection's clipboard payload.</summary>
    public class CacheTests : CoreTest
    {
        static FeatureCacheItem Item(long oid)
        {
            // OID 3 gives Point(3,3) and the attribute "x3", so an item's contents show which key
            // it came from.
            return new FeatureCacheItem(oid, new Point(oid, oid), new object[] { "x" + oid });
        }

        [Fact]
        public void CacheEvictsTheLeastRecentlyUsedAndKeepsEdits()
        {
            LRUCache<long, FeatureCacheItem> c = new LRUCache<long, FeatureCacheItem>(2);
            c.add(1, Item(1));
            c.add(2, Item(2));
            // Reading key 1 makes it the most recent, so adding 3 to the full two-slot cache
            // evicts 2 instead.
            c.get(1);
            c.add(3, Item(3));
            Assert.True(c.containsKey(1) && !c.containsKey(2) && c.containsKey(3));

            // adding a key again replaces its item
            FeatureCacheItem outro = Item(3);
            c.add(3, outro);
            Assert.Same(outro, c.get(3));
            // Replacing an existing key keeps the size at two.
            Assert.Equal(2, c.GetSize());

            // an edited item stays listed after it leaves the cache
            Assert.True(c.alteraStatus(1, Status.Update));
            c.add(4, Item(4));
            c.add(5, Item(5));
            Assert.False(c.containsKey(1));
            Assert.Equal(Status.Update, c.ListaEditados[1].status);

            // an insert deleted again leaves nothing to save
            FeatureCacheItem novo = Item(-1);
            novo.status = Status.Insert;
            c.add(-1, novo);
            // Deleting an item whose status is Insert drops it from both the cache and the edit
            // list, since there is nothing in the file to remove.
            Assert.True(c.alteraStatus(-1, Status.Delete));
            Assert.False(c.containsKey(-1) || c.ListaEditados.ContainsKey(-1));

            // with LimitarCache off nothing is evicted
            c.LimitarCache = false;
            c.add(6, Item(6));
            c.add(7, Item(7));
            Assert.True(c.containsKey(5) && c.containsKey(6) && c.containsKey(7));
        }

        [Fact]
        public void SelectionRoundTripsThroughTheClipboardPayload()
        {
            IVSVectorLayer layer = Open(Squares(Dir));
            layer.Seleccao.Add(layer.DataSourceVS.GetFeature(2));
            layer.Seleccao.Add(layer.DataSourceVS.GetFeature(0));
            // Adding feature 2 again is ignored, and the payload keeps the first order: 2, then 0.
            layer.Seleccao.Add(layer.DataSourceVS.GetFeature(2));

            // the clipboard keeps it serialised; FrmColar takes it back with "as"
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, layer.Seleccao.GetClipboardData());
            ms.Position = 0;
            ListaSeleccaoClipboard lst = new BinaryFormatter().Deserialize(ms) as ListaSeleccaoClipboard;

            Assert.Equal(new long[] { 2, 0 }, lst.items.Select(i => i.OID));
            Assert.Equal("f2", lst.items[0].ItemArray[0]);
            Assert.Equal(new BoundingBox(40, 0, 50, 10), lst.items[0].Geometry.GetBoundingBox());
            Assert.Equal(new[] { "NOME", "POP", "DATA" }, lst.campos);
            // The type is compared through GeometriaCompativelOGR against MultiPolygon, although
            // the layer itself reports Polygon.
            Assert.True(UtilsGeo.GeometriaCompativelOGR(wkbGeometryType.wkbMultiPolygon, lst.tipoDados));

            // a row without geometry (a null shape) goes as well
            IVSVectorLayer vazia = Open(Shapefile(Dir, "vazia", wkbGeometryType.wkbPolygon, (string)null));
            vazia.Seleccao.Add(vazia.DataSourceVS.GetFeature(0));
            ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, vazia.Seleccao.GetClipboardData());
            ms.Position = 0;
            lst = (ListaSeleccaoClipboard)new BinaryFormatter().Deserialize(ms);
            Assert.Equal("f0", lst.items[0].ItemArray[0]);
            Assert.Null(lst.items[0].Geometry);
        }
    }
}
