/*
 * Handles creating, updating, deleting and listing novedades, plus a read call by id. Each action
 * creates its own NovedadesService and checks HasErrors and LastError on it right after the call.
 * Service errors mostly come back with status 200 and the error inside the DataResponse, so
 * callers must inspect the payload; Delete alone can answer 404. Lists go through
 * ModelsMapper.MapListNovedadToDto before being returned, and any exception becomes a 400 with the
 * unexpected-error code plus the exception message.
 */
using DRAVIRIO.Tickets.API.Mappers;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Models.Dto;
using DRAVIRIO.Tickets.API.Service;
using Microsoft.AspNetCore.Mvc;
using System;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NovedadController : BaseController
    {
        /// <summary>
        /// Success carries an empty string as data together with ErrorModel.NoError().
        /// </summary>
        [HttpPost]
        public IActionResult Add([FromBody] WebNovedadDto novedadDto)
        {
            NovedadesService novedadesService = new NovedadesService();
            try
            {
                novedadesService.AddNovedad(novedadDto);
                if (novedadesService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));
                }

                return Ok(new DataResponse<string, ErrorModel>("", ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// The id comes from the route and the new values from the JSON body; both go to
        /// UpdateNovedad as received.
        /// </summary>
        [HttpPut("{id}")]
        public IActionResult Update(long id, [FromBody] WebNovedadDto novedadDto)
        {
            NovedadesService novedadesService = new NovedadesService();
            try
            {
                novedadesService.UpdateNovedad(id, novedadDto);
                if (novedadesService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));  
                }

                return Ok(new DataResponse<string, ErrorModel>("", ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// DeleteNovedad returns a flag. With an error and false the answer is 404, and with an
        /// error and true it is 200 with the error. With no error the flag itself is returned, so a
        /// call that reports no error but returns false still answers 200 with false.
        /// </summary>
        [HttpDelete("{id}")]
        public IActionResult Delete(long id)
        {
            try
            {
                NovedadesService novedadesService = new NovedadesService();
                var deleted = novedadesService.DeleteNovedad(id);
                if (novedadesService.HasErrors())
                {
                    if (!deleted) return NotFound(new DataResponse<ErrorModel>(novedadesService.LastError));
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));
                }

                return Ok(new DataResponse<bool, ErrorModel>(deleted, ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Returns everything GetNovedades yields, mapped to DTOs; GetVigentes below differs only
        /// in the service method it calls.
        /// </summary>
        [HttpGet]
        public IActionResult GetAll()
        {
            try
            {
                NovedadesService novedadesService = new NovedadesService();
                var novedades = novedadesService.GetNovedades();

                if (novedadesService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));
                }

                return Ok(new DataResponse<object>(ModelsMapper.MapListNovedadToDto(novedades)));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        [HttpGet("vigentes")]
        public IActionResult GetVigentes()
        {
            try
            {
                NovedadesService novedadesService = new NovedadesService();
                var novedades = novedadesService.GetVigentes();

                if (novedadesService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));
                }

                return Ok(new DataResponse<object>(ModelsMapper.MapListNovedadToDto(novedades)));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Passes the id to ReadNovedad; success answers a bare true rather than a DataResponse,
        /// unlike the other actions here.
        /// </summary>
        [HttpPost("read/{id}")]
        public IActionResult ReadNovedad(long id)
        {
            try
            {
                NovedadesService novedadesService = new NovedadesService();
                novedadesService.ReadNovedad(id);

                if (novedadesService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(novedadesService.LastError));
                }

                return Ok(true);
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }


    }
}
