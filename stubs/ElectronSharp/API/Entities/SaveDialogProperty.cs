// Stand-in for the Electron shell's .NET API (not served by any registry). Callers spell the member both ways.
namespace ElectronSharp.API.Entities;

public enum SaveDialogProperty
{
    showOverwriteConfirmation,
    ShowOverwriteConfirmation = showOverwriteConfirmation
}
