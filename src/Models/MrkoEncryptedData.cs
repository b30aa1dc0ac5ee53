/*
 * Holds an encrypted payload and its initialization vector, both as Base64 strings.
 */
namespace WELSAREX.Web.SelfHosted.Models
{
    public class MrkoEncryptedData
    {
        public string EncryptedBase64 { get; set; }
        public string InitializationVectorBase64 { get; set; }
    }
}
