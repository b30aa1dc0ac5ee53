// Stand-in for the Electron shell's .NET API (not served by any registry): windows are kept in a list, not drawn.
namespace ElectronSharp.API;

public class WindowManager
{
    private readonly List<BrowserWindow> _windows = new List<BrowserWindow>();

    public IReadOnlyCollection<BrowserWindow> BrowserWindows
    {
        get
        {
            lock (_windows)
            {
                return _windows.ToList();
            }
        }
    }

    public Task<BrowserWindow> CreateWindowAsync(string loadUrl)
    {
        var window = new BrowserWindow(loadUrl);
        lock (_windows)
        {
            _windows.Add(window);
        }
        return Task.FromResult(window);
    }
}
