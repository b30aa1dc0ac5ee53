// Stand-in for the Electron shell's .NET API (not served by any registry).
namespace ElectronSharp.API.Entities;

public class SaveDialogOptions
{
    public string Title { get; set; }
    public string DefaultPath { get; set; }
    public string ButtonLabel { get; set; }
    public SaveDialogProperty[] Properties { get; set; }
}
