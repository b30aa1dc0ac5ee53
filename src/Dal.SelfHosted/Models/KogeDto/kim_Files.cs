/*
 * Row of kim_Files. Data holds the file contents as bytes, alongside the name, MIME type, size and
 * checksum.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Файл КИМ
/// </summary>
public class kim_Files
{
    public int Id { get; set; }
    public string FileName { get; set; }
    public string MimeType { get; set; }
    public int FileSize { get; set; }
    public int LinkTypeId { get; set; }
    public string Checksum { get; set; }
    public DateTime CreateDate { get; set; }
    public byte[] Data { get; set; }
}
