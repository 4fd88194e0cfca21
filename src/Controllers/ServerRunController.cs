/*
 * Answers GET on the bare api route with a fixed text, outside BaseController's header checks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/")]
    [ApiController]
    public class ServerRunController : ControllerBase
    {
        [HttpGet]
        public ActionResult Start()
        {
            return Ok("Server run....");
        }
    }
}
