// Stand-in for the Electron shell's .NET API (not served by any registry): no shell is started.
using Microsoft.AspNetCore.Hosting;

namespace ElectronSharp.API;

public static class WebHostBuilderExtensions
{
    /// <summary>
    /// Joins the web host to the shell; without a shell the host runs as it is.
    /// </summary>
    public static IWebHostBuilder UseElectron(this IWebHostBuilder builder, string[] args)
    {
        return builder;
    }
}
