// Replacement for SharpMap, written from this project's calls: the quadtree spatial index of a shapefile and its .sidx file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using SharpMap.Geometries;

namespace SharpMap.Utilities.SpatialIndexing
{
    /// <summary>
    /// Settings for building the tree: a node is split while it holds more than tartricnt boxes
    /// and its depth is below maxdepth; minerror and mintricnt are kept for callers.
    /// </summary>
    public struct Heuristic
    {
        public int maxdepth;
        public int minerror;
        public int mintricnt;
        public int tartricnt;
    }

    /// <summary>
    /// Quadtree over feature boxes. Each node keeps the boxes that do not fit wholly inside one of
    /// its four quadrants; Search returns the ids of all boxes meeting the query box.
    /// </summary>
    public class QuadTree
    {
        public struct BoxObjects
        {
            public BoundingBox box;
            public uint ID;
        }

        /// <summary>
        /// Thrown by FromFile when the file is not an index written by this version.
        /// </summary>
        public class ObsoleteFileFormatException : Exception
        {
            public ObsoleteFileFormatException(string message)
                : base(message)
            {
            }
        }

        private const int FileMagic = 0x51544D53; // "SMTQ"
        private const int FileVersion = 2;

        private BoundingBox _Box;
        private List<BoxObjects> _Objects = new List<BoxObjects>();
        private QuadTree[] _Children;

        private QuadTree()
        {
        }

        /// <summary>
        /// Builds the tree over the given boxes; depth is the depth of this node (0 for the root).
        /// </summary>
        public QuadTree(List<BoxObjects> objList, int depth, Heuristic heurdata)
        {
            List<BoundingBox> boxes = new List<BoundingBox>(objList.Count);
            foreach (BoxObjects o in objList)
                boxes.Add(o.box);
            _Box = BoundingBox.Join(boxes) ?? new BoundingBox(0, 0, 0, 0);
            Build(objList, depth, heurdata);
        }

        private QuadTree(BoundingBox box, List<BoxObjects> objList, int depth, Heuristic heurdata)
        {
            _Box = box;
            Build(objList, depth, heurdata);
        }

        private void Build(List<BoxObjects> objList, int depth, Heuristic h)
        {
            int target = Math.Max(1, h.tartricnt);
            if (objList.Count <= target || depth >= h.maxdepth || _Box.Width <= 0 && _Box.Height <= 0)
            {
                _Objects = new List<BoxObjects>(objList);
                return;
            }

            Point c = _Box.GetCentroid();
            BoundingBox[] quads =
            {
                new BoundingBox(_Box.Left, c.Y, c.X, _Box.Top),
                new BoundingBox(c.X, c.Y, _Box.Right, _Box.Top),
                new BoundingBox(_Box.Left, _Box.Bottom, c.X, c.Y),
                new BoundingBox(c.X, _Box.Bottom, _Box.Right, c.Y)
            };
            List<BoxObjects>[] parts = new List<BoxObjects>[4];
            for (int i = 0; i < 4; i++)
                parts[i] = new List<BoxObjects>();
            foreach (BoxObjects o in objList)
            {
                int q = -1;
                for (int i = 0; i < 4 && q < 0; i++)
                    if (quads[i].Contains(o.box))
                        q = i;
                if (q < 0)
                    _Objects.Add(o);
                else
                    parts[q].Add(o);
            }

            List<QuadTree> children = new List<QuadTree>();
            for (int i = 0; i < 4; i++)
                if (parts[i].Count > 0)
                    children.Add(new QuadTree(quads[i], parts[i], depth + 1, h));
            _Children = children.Count > 0 ? children.ToArray() : null;
        }

        /// <summary>
        /// Box covering every indexed feature box.
        /// </summary>
        public BoundingBox Box
        {
            get { return _Box; }
            set { _Box = value; }
        }

        /// <summary>
        /// Ids of the boxes that meet the given box, in no particular order.
        /// </summary>
        public Collection<long> Search(BoundingBox box)
        {
            Collection<long> res = new Collection<long>();
            Search(box, res);
            return res;
        }

        private void Search(BoundingBox box, Collection<long> res)
        {
            if (!_Box.Intersects(box))
                return;
            foreach (BoxObjects o in _Objects)
                if (o.box.Intersects(box))
                    res.Add(o.ID);
            if (_Children != null)
                foreach (QuadTree child in _Children)
                    child.Search(box, res);
        }

        public void SaveIndex(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                bw.Write(FileMagic);
                bw.Write(FileVersion);
                Save(bw);
            }
        }

        private void Save(BinaryWriter bw)
        {
            WriteBox(bw, _Box);
            bw.Write(_Objects.Count);
            foreach (BoxObjects o in _Objects)
            {
                WriteBox(bw, o.box);
                bw.Write(o.ID);
            }
            int n = _Children == null ? 0 : _Children.Length;
            bw.Write(n);
            for (int i = 0; i < n; i++)
                _Children[i].Save(bw);
        }

        public static QuadTree FromFile(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                if (fs.Length < 8 || br.ReadInt32() != FileMagic || br.ReadInt32() != FileVersion)
                    throw new ObsoleteFileFormatException("The index file " + filename + " is not in the current format");
                try
                {
                    return Load(br);
                }
                catch (EndOfStreamException)
                {
                    throw new ObsoleteFileFormatException("The index file " + filename + " is truncated");
                }
            }
        }

        private static QuadTree Load(BinaryReader br)
        {
            QuadTree node = new QuadTree();
            node._Box = ReadBox(br);
            int count = br.ReadInt32();
            node._Objects = new List<BoxObjects>(count);
            for (int i = 0; i < count; i++)
            {
                BoxObjects o = new BoxObjects();
                o.box = ReadBox(br);
                o.ID = br.ReadUInt32();
                node._Objects.Add(o);
            }
            int n = br.ReadInt32();
            if (n > 0)
            {
                node._Children = new QuadTree[n];
                for (int i = 0; i < n; i++)
                    node._Children[i] = Load(br);
            }
            return node;
        }

        private static void WriteBox(BinaryWriter bw, BoundingBox b)
        {
            bw.Write(b.Left);
            bw.Write(b.Bottom);
            bw.Write(b.Right);
            bw.Write(b.Top);
        }

        private static BoundingBox ReadBox(BinaryReader br)
        {
            double minX = br.ReadDouble(), minY = br.ReadDouble(), maxX = br.ReadDouble(), maxY = br.ReadDouble();
            return new BoundingBox(minX, minY, maxX, maxY);
        }
    }
}
