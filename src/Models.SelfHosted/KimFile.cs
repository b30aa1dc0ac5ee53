/*
 * A stored file with its raw bytes; ResultExtractor names its archive entry files/{Id}_{Name}.
 */
namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Файл КИМ
/// </summary>
public class KimFile
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string MimeType { get; set; }
    public string Checksum { get; set; }
    public byte[] Data { get; set; }
}
