/*
 * Serves ticket operations through one TicketService held by the controller. The operations are
 * fetching a ticket, creating one from a multipart form, listing unassigned, pending and closed
 * tickets with optional filters, closing a ticket and recording a survey. After each service call
 * the action checks HasErrors and LastError; service errors answer 400, except in GetItem, which
 * answers 200 with the error. The three list actions read their filters from the query string,
 * turn the date strings into an optional range and map the results with
 * ModelsMapper.MapListTicketToDto. Any exception, including an unparseable date, returns 400 with
 * the unexpected-error code and the exception message.
 */
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http.Features;
using DRAVIRIO.Tickets.API.Mappers;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Models.Dto;
using DRAVIRIO.Tickets.API.Service;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TicketController : BaseController
    {
        /// <summary>
        /// A new TicketService comes with each controller instance, which MVC creates per request
        /// by default.
        /// </summary>
        private TicketService ticketService = new TicketService();

        /// <summary>
        /// On success the ticket is mapped to TicketResponseDto; a service error answers 200 with
        /// the error, unlike the other actions in this controller.
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        public IActionResult GetItem(int id)
        {
            try
            {
                var ticket = ticketService.GetItem(id);
                if (ticketService.HasErrors()) return Ok(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<TicketResponseDto, ErrorModel>(ModelsMapper.MapTicketResponseToDto(ticket), ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// DisableRequestSizeLimit lifts the server's request body size limit for this action so
        /// large forms can be posted. The whole form collection goes to AddTicket, and success
        /// returns an empty string as data.
        /// </summary>
        [HttpPost("add")]
        [DisableRequestSizeLimit]
        public IActionResult Add([FromForm] IFormCollection dataCollections)
        {
            try
            {
                ticketService.AddTicket(dataCollections);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<string>(""));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Filters come from the query keys pin, fechaDesde, fechaHasta and sistema. A missing key
        /// reads as an empty string, which means no bound for the dates and is passed through as is
        /// for pin and sistema.
        /// </summary>
        [HttpGet]
        [Route("unassigned")]
        public IActionResult GetUnassignedTickets()
        {
            try
            {
                string pin = HttpContext.Request.Query["pin"].ToString() ?? "";
                string stFechaDesde = HttpContext.Request.Query["fechaDesde"].ToString() ?? "";
                string stFechaHasta = HttpContext.Request.Query["fechaHasta"].ToString() ?? "";
                string sistema = HttpContext.Request.Query["sistema"].ToString() ?? "";
                DateTime? dfechaDesde = null;
                DateTime? dfechaHasta = null;
                // Date strings are parsed with Convert.ToDateTime, which follows the server's
                // current culture; text it cannot parse throws and ends in the catch block's 400.
                if (stFechaDesde != "") dfechaDesde = Convert.ToDateTime(stFechaDesde);
                // The end bound moves to midnight of the following day, so a fechaHasta of day D
                // becomes D+1 at 00:00 and any time during D falls before it.
                if (stFechaHasta != "") dfechaHasta = Convert.ToDateTime(stFechaHasta).AddDays(1);
                var tickets = ticketService.GetUnassignedTickets(pin, dfechaDesde, dfechaHasta, sistema);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<List<WebTicketDto>, ErrorModel>(ModelsMapper.MapListTicketToDto(tickets), ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Same parsing as the unassigned list, with an extra numeroTicket query key passed to the
        /// service as a string.
        /// </summary>
        [HttpGet]
        [Route("pending")]
        public IActionResult GetPendingTickets()
        {
            try
            {
                string pin = HttpContext.Request.Query["pin"].ToString() ?? "";
                string nroTicket = HttpContext.Request.Query["numeroTicket"].ToString() ?? "";
                string stFechaDesde = HttpContext.Request.Query["fechaDesde"].ToString() ?? "";
                string stFechaHasta = HttpContext.Request.Query["fechaHasta"].ToString() ?? "";
                string sistema = HttpContext.Request.Query["sistema"].ToString() ?? "";
                DateTime? dfechaDesde = null;
                DateTime? dfechaHasta = null;
                if (stFechaDesde != "") dfechaDesde = Convert.ToDateTime(stFechaDesde);
                if (stFechaHasta != "") dfechaHasta = Convert.ToDateTime(stFechaHasta).AddDays(1);
                var tickets = ticketService.GetPendingTickets(pin, nroTicket, dfechaDesde, dfechaHasta, sistema);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<List<WebTicketDto>, ErrorModel>(ModelsMapper.MapListTicketToDto(tickets), ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Mirrors the pending list, including the numeroTicket filter and the one-day shift of
        /// fechaHasta, but asks the service for closed tickets.
        /// </summary>
        [HttpGet]
        [Route("closed")]
        public IActionResult GetClosedTickets()
        {
            try
            {
                string pin = HttpContext.Request.Query["pin"].ToString() ?? "";
                string nroTicket = HttpContext.Request.Query["numeroTicket"].ToString() ?? "";
                string stFechaDesde = HttpContext.Request.Query["fechaDesde"].ToString() ?? "";
                string stFechaHasta = HttpContext.Request.Query["fechaHasta"].ToString() ?? "";
                string sistema = HttpContext.Request.Query["sistema"].ToString() ?? "";
                DateTime? dfechaDesde = null;
                DateTime? dfechaHasta = null;
                if (stFechaDesde != "") dfechaDesde = Convert.ToDateTime(stFechaDesde);
                if (stFechaHasta != "") dfechaHasta = Convert.ToDateTime(stFechaHasta).AddDays(1);
                var tickets = ticketService.GetClosedTickets(pin, nroTicket, dfechaDesde, dfechaHasta, sistema);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<List<WebTicketDto>, ErrorModel>(ModelsMapper.MapListTicketToDto(tickets), ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Closing is exposed as a GET; success returns an empty 200 without a DataResponse.
        /// </summary>
        [HttpGet]
        [Route("close/{id}")]
        public IActionResult CloseTicket(int id)
        {
            try
            {
                ticketService.CloseTicketById(id);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// The route id overwrites any TicketId sent in the body before the survey goes to
        /// AddSurvey. The WebCalificacion the service returns comes back as is, without a DTO
        /// mapping.
        /// </summary>
        [HttpPost]
        [Route("{id}/survey")]
        public IActionResult AddSurvey(int id, [FromBody] WebCalificacionDto webCalificacionDto)
        {
            try
            {
                webCalificacionDto.TicketId = id;
                var calificacion = ticketService.AddSurvey(webCalificacionDto);
                if (ticketService.HasErrors()) return BadRequest(new DataResponse<ErrorModel>(ticketService.LastError));
                return Ok(new DataResponse<WebCalificacion, ErrorModel>(calificacion, ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }
    }
}
