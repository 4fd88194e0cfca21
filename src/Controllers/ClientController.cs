/*
 * Serves lookups of client data: systems by key or by client id, phones, a client by CUIT, and
 * modules for a system. Each lookup goes through a fresh CRMService created per call. Every action
 * calls one service method, checks HasErrors and LastError on the same instance, then wraps the
 * result in a DataResponse. Service errors return 200 with the error for the systems and phones
 * lookups but 400 for the CUIT and module lookups, and exceptions always return 400 with the
 * unexpected-error code and the exception message appended.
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
    public class ClientController : BaseController
    {
        /// <summary>
        /// Takes one path segment after systems; the literal route systems/phones takes precedence
        /// over this template, so a key of phones never reaches here.
        /// </summary>
        [HttpGet("systems/{key}")]
        public IActionResult GetSystemsByKeys([FromRoute] string key)
        {
            try
            {
                CRMService crmService = new CRMService();
                var systems = crmService.GetSystems(key);

                if (crmService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(crmService.LastError));
                }

                return Ok(new DataResponse<object>(systems));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// A non-numeric id fails int binding, and the ApiController attribute then answers 400
        /// before the body runs.
        /// </summary>
        [HttpGet("systems/client/{id}")]
        public IActionResult GetSystemsByClient([FromRoute] int id)
        {
            try
            {
                CRMService crmService = new CRMService();
                var systems = crmService.GetSystemsByClient(id);

                if (crmService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(crmService.LastError));
                }

                return Ok(new DataResponse<object>(systems));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Exempt from the session check because BaseController lists the getphones action, though
        /// the access token is still required.
        /// </summary>
        [HttpGet("systems/phones")]
        public IActionResult GetPhones()
        {
            try
            {
                CRMService crmService = new CRMService();
                var paises = crmService.GetPhones();

                if (crmService.HasErrors())
                {
                    return Ok(new DataResponse<ErrorModel>(crmService.LastError));
                }

                return Ok(new DataResponse<object>(paises));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        /// <summary>
        /// Exempt from the session check through the validacioncuit action name. On a service error
        /// it answers 400 with a bare ErrorModel rather than one wrapped in DataResponse; on
        /// success the client is mapped to ClienteDto and paired with ErrorModel.NoError().
        /// </summary>
        [HttpGet("{cuit}")]
        public IActionResult ValidacionCuit([FromRoute] string cuit)
        {
            CRMService crmService = new CRMService();
            try
            {
                var cliente = crmService.GetClientByCuit(cuit);

                if (crmService.HasErrors())
                {
                    return BadRequest(new ErrorModel(crmService.LastError.Code, crmService.LastError.Message));
                }

                return Ok(new DataResponse<ClienteDto, ErrorModel>(ModelsMapper.MapClienteToDto(cliente), ErrorModel.NoError()));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }

        [HttpGet("modulos/{idSis}/{key}")]
        public IActionResult GetModulos([FromRoute] string idSis, [FromRoute] string key)
        {
            try
            {
                CRMService crmService = new CRMService();
                var modulos = crmService.GetModulos(idSis, key);

                if (crmService.HasErrors())
                {
                    return BadRequest(new DataResponse<ErrorModel>(crmService.LastError));
                }

                return Ok(new DataResponse<object>(modulos));
            }
            catch (Exception e)
            {
                return BadRequest(new DataResponse<ErrorModel>(new ErrorModel(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message)));
            }
        }
    }
}
