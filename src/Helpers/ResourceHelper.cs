using System.Diagnostics;

namespace WELSAREX.Web.SelfHosted.Helpers;

/// <summary>
/// Ресурсы программы и окна рабочего стола
/// </summary>
public static class ResourceHelper
{
    /// <summary>
    /// Файл, вшитый в сборку как ресурс (папка Resources)
    /// </summary>
    public static byte[] GetFile(string name)
    {
        using var stream = typeof(ResourceHelper).Assembly.GetManifestResourceStream("WELSAREX.Web.SelfHosted.Resources." + name);
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Поднимает окно диалога с этим заголовком через wmctrl, если он установлен; иначе ничего не делает
    /// </summary>
    public static void UseWindowHelper(string title)
    {
        var tool = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
            .Select(dir => Path.Combine(dir, "wmctrl")).FirstOrDefault(File.Exists);
        if (tool != null)
        {
            Process.Start(tool, new[] { "-a", title })?.Dispose();
        }
    }
}
