using System.Runtime.InteropServices;

namespace WELSAREX.Dal.SelfHosted.Helpers;

/// <summary>
/// Возврат освобождённой неуправляемой памяти системе
/// </summary>
public static class MemoryHelper
{
    [DllImport("libc", EntryPoint = "malloc_trim")]
    private static extern int MallocTrim(UIntPtr pad);

    /// <summary>
    /// Собирает мусор и на Linux отдаёт системе свободные страницы кучи (malloc_trim)
    /// </summary>
    public static void TrimUnmanagedMemory()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            MallocTrim(UIntPtr.Zero);
        }
    }
}
