/*
 * Registry of exporter types: the static constructor seeds four types, and GetExportadores creates
 * a fresh instance of each one that has a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RenleVan.Core.Exportadores 
{
    public class Exportadores
    {
        static List<Type> _ExportadoresType;

        /// <summary>
        /// Classes que suportam a interface IExportador
        /// </summary>
        public static List<Type> ExportadoresTypes
        {
            get
            {
                // The getter replaces a null list, which the setter allows, with a new empty one.
                if (_ExportadoresType == null)
                { 
                    _ExportadoresType = new List<Type>();
                }
                return Exportadores._ExportadoresType;
            }
            set { Exportadores._ExportadoresType = value; }
        }
        static Exportadores()
        {
            _ExportadoresType = new List<Type>();
            _ExportadoresType.Add(typeof(ExportadorMySQL));
            _ExportadoresType.Add(typeof(ExportadorSHP));
            _ExportadoresType.Add(typeof(ExportadorPostGIS));
            _ExportadoresType.Add(typeof(ExportadorSQL));

        }
        /// <summary>
        /// Obtém todos os tipos de exportadores
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetExportadoresType()
        {
            return _ExportadoresType;
        
        }
        /// <summary>
        /// Obtém todos os tipos de exportadores
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<IExportador> GetExportadores()
        {
            foreach (Type t in GetExportadoresType())
            { 
                // An empty type array finds only a public parameterless constructor; types without
                // one are skipped.
                ConstructorInfo cons=t.GetConstructor(new Type[]{});
                if (cons != null)
                {
                    IExportador exp = (IExportador)cons.Invoke(null);
                    if (exp != null)
                    {
                        // Lazy iterator: each enumeration constructs new exporter instances.
                        yield  return exp;
                    }
                
                }
            }
        }
    }
}
