/*
 * Request body in which PreparedExamId arrives as a string and the flag as an integer.
 */
namespace WELSAREX.Models.SelfHosted;

public class SaveVoiceIsFirstModel
{
    public string PreparedExamId { get; set; }
    public int VoiceIsFirst { get; set; }
}
