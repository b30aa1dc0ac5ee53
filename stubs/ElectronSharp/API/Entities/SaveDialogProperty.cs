// Stand-in for the Electron shell's .NET API (not served by any registry).
namespace ElectronSharp.API.Entities;

public enum SaveDialogProperty
{
    showOverwriteConfirmation
}
