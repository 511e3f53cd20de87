/*
 * Host handed to scripts: shows a message and exposes the application.
 */
namespace RenleVan.Core.Scripting
{
    public interface IVSHost
    {
        void ShowMessage(string Message);

        IApplicationUI VSApplication { get; }
    }
}
