/*
 * Lists and updates parameters and sends a test email. It uses a ParametrosService created inside
 * each action and a HostService injected through the constructor. Each service reports failure
 * through HasErrors and LastError, which the actions return with status 200 inside a DataResponse,
 * while exceptions become 400 with the unexpected-error code. Parameters are mapped to
 * WebParametroDto before being sent.
 */
using DRAVIRIO.Tickets.API.Mappers;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using DRAVIRIO.Tickets.API.Service;
using DRAVIRIO.Tickets.API.Utils;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace DRAVIRIO.Tickets.API.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ParametroController : BaseController
    {
        /// <summary>
        /// Supplied by dependency injection, unlike the other services, which are built with new
        /// inside each action.
        /// </summary>
        private readonly HostService _hostService;

        public ParametroController(HostService hostService)
        {
            _hostService = hostService;
        }

        [HttpGet]
        public IActionResult GetParametros()
        {
            try
            {
                ParametrosService parametrosService = new ParametrosService();
                var parametros = parametrosService.GetParametros();

                if (parametrosService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(parametrosService.LastError));
                }

                return Ok(new DataResponse<List<WebParametroDto>>(ModelsMapper.MapListParametroToDto(parametros)));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// The route id and the body DTO go to UpdateParametro; success returns an empty string
        /// with ErrorModel.NoError().
        /// </summary>
        [HttpPut("{id}")]
        public IActionResult Update(int id, [FromBody] WebParametroDto parametroDto)
        {
            ParametrosService parametrosService = new ParametrosService();
            try
            {
                parametrosService.UpdateParametro(id, parametroDto);
                if (parametrosService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(parametrosService.LastError));
                }

                return Ok(new DataResponse<string, ErrorModel>("", ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Takes no input: the recipients come from HostService.GetTestEmailsByHost. The order
        /// matters because a host lookup error returns at once and no email is attempted. Only when
        /// both services report no error does the call return the empty success response.
        /// </summary>
        [HttpPost("sendtestemail")]
        public IActionResult SendTestEmail()
        {
            ParametrosService parametrosService = new ParametrosService();
            try
            {
                var emailDestino = _hostService.GetTestEmailsByHost();
                if (_hostService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(_hostService.LastError));
                }
                parametrosService.SendTestEmail(emailDestino);
                if (parametrosService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(parametrosService.LastError));
                }

                return Ok(new DataResponse<string, ErrorModel>("", ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

    
    }
}
