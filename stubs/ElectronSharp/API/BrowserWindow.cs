// Stand-in for the Electron shell's .NET API (not served by any registry): a window that is not drawn.
namespace ElectronSharp.API;

public class BrowserWindow
{
    public BrowserWindow(string url)
    {
        Url = url;
    }

    public string Url { get; }
}
