// Stand-in for the Electron shell's .NET API (not served by any registry): dialogs answer from the folder named by
// the environment variable ELECTRON_DIALOG_FOLDER, and as cancelled when it is not set.
using ElectronSharp.API.Entities;

namespace ElectronSharp.API;

public class Dialog
{
    public const string FolderVariable = "ELECTRON_DIALOG_FOLDER";

    private static string Folder => Environment.GetEnvironmentVariable(FolderVariable);

    /// <summary>
    /// The chosen file: the folder plus the default name; empty when cancelled.
    /// </summary>
    public Task<string> ShowSaveDialogAsync(BrowserWindow window, SaveDialogOptions options)
    {
        return Task.FromResult(string.IsNullOrEmpty(Folder) ? string.Empty : Path.Combine(Folder, options.DefaultPath ?? string.Empty));
    }

    /// <summary>
    /// The chosen folder; no entries when cancelled.
    /// </summary>
    public Task<string[]> ShowOpenDialogAsync(BrowserWindow window, OpenDialogOptions options)
    {
        return Task.FromResult(string.IsNullOrEmpty(Folder) ? Array.Empty<string>() : new[] { Folder });
    }
}
