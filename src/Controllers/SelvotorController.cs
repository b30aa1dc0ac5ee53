using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    /// <summary>
    /// This class is abstract and declares no actions, so only derived controllers are routed under
    /// the "selvotor2" prefix, and they require authentication.
    /// </summary>
    [Route("selvotor2")]
    [Authorize]
    public abstract class SelvotorController : Controller
    {
    }
}
