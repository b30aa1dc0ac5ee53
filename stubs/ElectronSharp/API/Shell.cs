// Stand-in for the Electron shell's .NET API (not served by any registry): no file manager is opened.
namespace ElectronSharp.API;

public class Shell
{
    /// <summary>
    /// Opens the path in the desktop's file manager; answers the error text, empty on success.
    /// </summary>
    public Task<string> OpenPathAsync(string path)
    {
        return Task.FromResult(Directory.Exists(path) || File.Exists(path) ? string.Empty : "No such path: " + path);
    }
}
