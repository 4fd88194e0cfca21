/*
 * Accepts a multipart form upload and passes the whole form collection to ImageService.Upload. It
 * returns the service's result, or its LastError, inside a DataResponse with status 200.
 */
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ImageController : BaseController
    {
        /// <summary>
        /// A new ImageService comes with each controller instance, which MVC creates per request by
        /// default.
        /// </summary>
        ImageService imageService = new ImageService();

        [HttpPost("upload")]
        public IActionResult Add([FromForm] IFormCollection dataCollections)
        {
            try
            {
                var r = imageService.Upload(dataCollections);

                if (imageService.HasErrors()) return Ok(new DataResponse<ErrorModel>(imageService.LastError));
                return Ok(new DataResponse<object>(r));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }
    }
}
