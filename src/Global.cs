/*
 * Holds project-wide password constants for files and technical specifications, readable anywhere
 * in the assembly.
 */
namespace WELSAREX.Web.SelfHosted
{
    /// <summary>
    /// Общие константы проекта
    /// </summary>
    public static class Global
    {
        public const string FilePass = "FILE_PASSWORD_PLACEHOLDER";
        public const string TechSpecPass = "TECH_SPEC_PASSWORD_PLACEHOLDER";
    }
}
