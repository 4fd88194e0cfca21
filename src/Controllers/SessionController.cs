/*
 * Logs users in and out through a SessionService created per action; BaseController exempts the
 * login and logout actions from the session check but still requires the access token.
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
    public class SessionController : BaseController
    {
        /// <summary>
        /// Login returns the session and, through out parameters, the systems, client, session type
        /// and abonoInfoDto, which ModelsMapper combines into one WebSessionLoginDto.
        /// </summary>
        [HttpPost("login")]
        public IActionResult Login(WebUsuarioDto model)
        {
            SessionService sessionService = new SessionService();
            try
            {
                var session = sessionService.Login(model, out var sistemas, out var cliente, out var tipoSession, out var abonoInfoDto);

                if (sessionService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(sessionService.LastError));
                }

                var sessionModel = ModelsMapper.MapWebSessionToLoginDto(session, sistemas, cliente, tipoSession, abonoInfoDto);

                // The error slot carries LastError as it stands after a successful call, not
                // ErrorModel.NoError().
                return Ok(new DataResponse<WebSessionLoginDto, ErrorModel>(sessionModel, sessionService.LastError));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// The sessionId parameter binds from the request header of that name. Header names match
        /// without regard to case, so this is the same SessionId header BaseController reads.
        /// </summary>
        [HttpPost("logout")]
        public IActionResult Logout([FromHeader] string sessionId)
        {
            SessionService sessionService = new SessionService();
            try
            {
                sessionService.Logout(sessionId);
                if (sessionService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(sessionService.LastError));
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
