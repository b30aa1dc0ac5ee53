// Stand-in for the Electron shell's .NET API (not served by any registry): no window is drawn.
namespace ElectronSharp.API;

/// <summary>
/// Entry point of the shell API: windows, dialogs, shell.
/// </summary>
public static class Electron
{
    public static WindowManager WindowManager { get; } = new WindowManager();
    public static Dialog Dialog { get; } = new Dialog();
    public static Shell Shell { get; } = new Shell();

    /// <summary>
    /// The shell hands its connection token to the program here; the stand-in has none to read.
    /// </summary>
    public static void ReadAuth()
    {
    }
}
