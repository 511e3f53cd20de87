/*
 * Finds plugin DLLs in three places, in this order: a plugins subfolder of the startup directory,
 * vsp_*.dll files in the startup directory itself, and DLL paths stored as values under the plugin
 * registry key in LocalMachine and then CurrentUser. The constructor does all of this discovery.
 * ValidaPlugin loads one assembly, creates an instance of each class that implements IPlugin, and
 * keeps the first plugin seen for each Name in both the list and the dictionary. CarregaAutoLoad
 * is meant to be called afterwards, and it hands the same application object to every plugin
 * flagged AutoLoad.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Microsoft.Win32;
using System.Windows.Forms;
using RenleVan.Base;
using SharpMap;
using SharpMap.Layers;
using SharpMap.CoordinateSystems;
using SharpMap.Forms;
using SharpMap.Rendering;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Styles;

namespace RenleVan.Core.Plugin
{
    /// <summary>
    /// Gere os pluggins do RenleVan
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// The constructor stores this before any scan, because ValidaPlugin reaches the splash
        /// screen through app.MainForm.
        /// </summary>
        public IApplicationUI app;
        /// <summary>
        /// Holds the plugins in discovery order, which is the order CarregaAutoLoad loads them.
        /// </summary>
        public List<IPlugin> plugins=new List<IPlugin>();
        /// <summary>
        /// Keyed by plugin Name, so a later plugin with a Name already present is dropped; a DLL
        /// found both in a folder and in the registry yields one entry.
        /// </summary>
        public Dictionary<string, IPlugin> pluginNames = new Dictionary<string, IPlugin>();
        /// <summary>
        /// The path is relative to each hive; every value under it holds a DLL path, and the value
        /// name appears only in error messages.
        /// </summary>
        public string PluginRegKey = @"Software\Ralnotix\RenleVan\Plugins";


        /// <summary>
        /// Minha aplicação. Passada para os pluggins.
        /// </summary>
        /// <param name="app"></param>
        public PluginManager(IApplicationUI app)
        {
            this.app=app;
            try
            {
                //Procura no Directotio Aplicação /plugins
                String dir = Application.StartupPath + "\\plugins";
                String[] _files;

                // A missing plugins folder is skipped, but the startup directory and the registry
                // are still searched.
                if (Directory.Exists(dir))
                {
                    _files = Directory.GetFiles(dir, "*.dll");

                    foreach (String fn in _files)
                    {
                        // Each file has its own try, so one bad DLL is reported and the scan
                        // continues.
                        try 
                        {
                            ValidaPlugin(fn);
                        }catch (Exception ex) 
                        {
                            FrmException.Show("Erro ao validar plugin "+fn,ex);
                        }
                    }
                }

                // Only vsp_-prefixed DLLs are taken here, so other assemblies beside the
                // executable are not loaded.
                dir = Application.StartupPath;//procura soh file com mesmo rasa
                String[] files = Directory.GetFiles(dir, "vsp_*.dll");

                foreach (String fn in files)
                {
                    try 
                    {
                        ValidaPlugin(fn);
                    }catch (Exception ex) 
                    {
                        FrmException.Show("Erro ao validar plugin "+fn,ex);
                        FrmException.Show("Erro ao validar plugin " , "Definido em "+ fn, ex);
                    }
                }
                


                //Procura no registy pluginManager
                RegistryKey[] keys = new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser };

                // LocalMachine is read before CurrentUser, and the first Name wins, so a plugin
                // with the same Name in both keeps the LocalMachine one.
                foreach(RegistryKey key in keys)
                {
                    RegistryKey pluginsKey = key.OpenSubKey(PluginRegKey);
                    if (pluginsKey != null)
                    {
                        foreach(string k in pluginsKey.GetValueNames())
                        {
                            String fname = (string)pluginsKey.GetValue(k);
                            try 
                            {
                                ValidaPlugin(fname);
                            }catch (Exception ex) 
                            {
                                FrmException.Show("Erro ao validar plugin " , "Definido no Registry em " + pluginsKey.Name + "\\"+ k+"="+fname, ex);
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { FrmException.Show(ex); }
        }

        /// <summary>
        /// Valida se um ficheiro DLL tem plugins
        /// Caso tenha adiciona-os ao pluginManager
        /// </summary>
        /// <param name="fn">ficheiro dll</param>
        /// <returns>true encontrou e adicionou um ou mais plugins</returns>
        public bool ValidaPlugin(String fn)
        {
            bool encontrou=false;
            // LoadFrom loads by path, and GetTypes can throw if some types fail to load; the
            // caller's catch handles that.
            Assembly DLL = Assembly.LoadFrom(fn);
            Type[] DLLTypes = DLL.GetTypes();
            foreach (Type t in DLLTypes)
            {
                // Matches the interface by its full name string rather than by type identity.
                Type iType = t.GetInterface("RenleVan.Core.Plugin.IPlugin");
                if (iType != null)
                {
                    // Requires a public parameterless constructor, and the instance is built even
                    // when its Name turns out to be a duplicate.
                    IPlugin plugin = (IPlugin)Activator.CreateInstance(t);
                    if (!pluginNames.ContainsKey(plugin.Name))
                    {
                        pluginNames.Add(plugin.Name, plugin);
                        plugins.Add(plugin);
                        app.MainForm.AdicionaVersaoSplash(plugin.Name, t);
                    }
                    // Set even for duplicates, so the result is true whenever the DLL contains any
                    // IPlugin type.
                    encontrou = true;//valido
                }
            }

            return encontrou;
        }

        /// <summary>
        /// Carrega pluging que devem ser carregados automaticamente
        /// </summary>
        public void CarregaAutoLoad()
        {
            // If one plugin's Load throws, it is skipped and the remaining plugins still load.
            foreach (IPlugin plugin in plugins)
                if (plugin.AutoLoad)
                    try
                    {
                        plugin.Load(app);
                    }
                    catch (Exception)
                    { 
                    }
        }
    }
}
