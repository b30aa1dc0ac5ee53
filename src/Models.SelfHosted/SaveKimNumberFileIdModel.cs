/*
 * Request body pairing a prepared exam with a file id.
 */
namespace WELSAREX.Models.SelfHosted;

public class SaveKimNumberFileIdModel
{
    public int PreparedExamId { get; set; }
    public int FileId { get; set; }
}
