/*
 * Row of main_Test; GetTestDescription reads its Name, Description and Duration.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Тест
/// </summary>
public class main_Test
{
    public int Id { get; set; }
    public int? HtmlTextId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Duration { get; set; }
}
