/*
 * Request body carrying the variant for a new work.
 */
namespace WELSAREX.Models.SelfHosted;

public class NewExamWorkParam
{
    public int VariantId { get; set; }
}
