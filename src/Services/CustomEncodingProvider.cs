/*
 * When registered as an encoding provider, this supplies only the current culture's OEM code page,
 * taken from the code-pages provider; every other request falls through to other providers.
 */
using System.Text;

namespace WELSAREX.Web.SelfHosted.Services
{
    /// <summary>
    /// This class returns the OEM encoding of the current culture
    /// </summary>
    public class CustomEncodingProvider : EncodingProvider
    {
        public override Encoding GetEncoding(int codepage)
        {
            // The culture is read on each call, so changing CurrentCulture changes which code page
            // this provider serves.
            if (codepage == System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage) // e.g. 852 = Central European
                return CodePagesEncodingProvider.Instance.GetEncoding(codepage);
            
            // return null if the encoding was not handled
            return null;
        }

        public override Encoding GetEncoding(string name)
        {
            // Lookups by name never resolve here; only numeric code-page requests do.
            return null;
        }
    }
}
