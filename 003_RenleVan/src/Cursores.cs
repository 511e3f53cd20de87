/*
 * Supplies the cursors used by the map tools. Six properties load .cur files from a "Cursores"
 * folder beside the executable, and the other four return stock Windows Forms cursors. Each
 * file-based cursor is built once per file name and kept in a static dictionary, so later reads of
 * the same property return the same Cursor object.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace RenleVan
{
    public class Cursores
    {
        /// <summary>
        /// Cache shared by every file-based property, keyed by the bare file name such as
        /// "dicas.cur".
        /// </summary>
        private static Dictionary<string, Cursor> dicioCursores = new Dictionary<string, Cursor>();

        public static Cursor Dicas
        {
            get { return CriaCursor("dicas.cur"); }
        }

        public static Cursor Identificar
        {
            get { return CriaCursor("identificar.cur"); }
        }

        public static Cursor Mover
        {
            get { return CriaCursor("mover.cur"); }
        }

        public static Cursor Pan
        {
            get { return CriaCursor("pan.cur"); }
        }

        public static Cursor Selec_mais
        {
            get { return CriaCursor("selec_mais.cur"); }
        }

        public static Cursor Selec_menos
        {
            get { return CriaCursor("selec_menos.cur"); }
        }

        public static Cursor Medir
        {
            get { return Cursors.Cross; }
        }

        public static Cursor ZoomIn
        {
            get { return Cursors.Cross; }
        }

        public static Cursor ZoomOut
        {
            get { return Cursors.Cross; }
        }

        public static Cursor Seleccao
        {
            get { return Cursors.Arrow; }
        }

        private static Cursor CriaCursor(string ficheiro)
        {
            Cursor cr;
            // A name already in the cache returns the stored cursor without touching the disk
            // again.
            if (!dicioCursores.TryGetValue(ficheiro, out cr))
            {
                string pasta = Path.GetDirectoryName(Application.ExecutablePath);
                // If the file is missing or invalid, the constructor throws before Add runs, so
                // nothing is cached and the next read tries to load it again.
                cr = new Cursor(pasta + "\\Cursores\\" + ficheiro);
                dicioCursores.Add(ficheiro, cr);
            }
            return cr;
        }
    }
}
