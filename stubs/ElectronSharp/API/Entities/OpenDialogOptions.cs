// Stand-in for the Electron shell's .NET API (not served by any registry).
namespace ElectronSharp.API.Entities;

public class OpenDialogOptions
{
    public string Title { get; set; }
    public string ButtonLabel { get; set; }
    public OpenDialogProperty[] Properties { get; set; }
}
