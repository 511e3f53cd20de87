/*
 * Plugin with name, description, load flags and a Load call given the application.
 */
namespace RenleVan.Core.Plugin
{
    public interface IPlugin
    {
        string Name { get;}
        string Description { get;}
        bool Loaded { get; }
        bool AutoLoad { get; }
        void Load(IApplicationUI app);
        string ToString();
    }
}
