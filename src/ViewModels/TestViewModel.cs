/*
 * Holds an id, a name and a description for one test.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class TestViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
