/*
 * Exposes a GET endpoint that runs the batch job closing tickets and sending their notices through
 * the injected BatchService. BaseController exempts the batch controller from the session check
 * but still requires the access token header.
 */
using Microsoft.AspNetCore.Mvc;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Service;
using System;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BatchController : BaseController
    {
        private readonly BatchService _batchService;

        public BatchController(BatchService batchService)
        {
            _batchService = batchService;
        }

        [HttpGet]
        [Route("noticeandclosetkt")]
        public IActionResult CloseTicket()
        {
            try
            {
                _batchService.CloseAndNoticeTicket();

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }
    }
}
