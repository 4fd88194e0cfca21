/*
 * Gatekeeps every action of the controllers that derive from this class. Because the class
 * implements IActionFilter, MVC calls OnActionExecuting before each action, and setting
 * context.Result there stops the action and returns that result instead. Requests to the Test and
 * Download controllers pass untouched. All other requests must send an Authorization header equal,
 * ignoring case, to the AccessToken setting. Unless MustControlSession exempts the route, they
 * must also send a SessionId header that SessionHelper accepts.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Http.Features;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Utils;
using DRAVIRIO.Tickets.API.Service;
using DRAVIRIO.Tickets.API.Mappers;

namespace DRAVIRIO.Tickets.API.Controllers
{
    public class BaseController : ControllerBase, IActionFilter
    {
        /// <summary>
        /// Nothing is done after an action runs; the member exists because IActionFilter requires
        /// it.
        /// </summary>
        public void OnActionExecuted(ActionExecutedContext context)
        {

        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            // The controller route value is the class name without its Controller suffix, and this
            // test is case-sensitive, unlike the lowercase tests in MustControlSession.
            if (context.ActionDescriptor.RouteValues["controller"] != "Test" && context.ActionDescriptor.RouteValues["controller"] != "Download")
            {
                // Missing headers read as empty strings here rather than null.
                string key = Request.Headers["Authorization"].ToString();
                string sesionId = Request.Headers["SessionId"].ToString();
                string accessTkn = ConfigurationManager.AppSetting["AccessToken"];
                if (key.ToUpper() != accessTkn.ToUpper())
                {
                    context.Result = new ObjectResult("Unauthorized") { StatusCode = 401 };
                }
                else
                {
                    // The session is checked only after the token matches, so a wrong token
                    // answers 401 even on routes that are exempt from sessions.
                    if (MustControlSession(context))
                    {
                        if (!IsValidSession(sesionId))
                        {
                            context.Result = new ObjectResult("Unauthorized") { StatusCode = 401 };
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the id up through SessionHelper.ValidateSession; a null result means 401,
        /// otherwise the session is stored with SetSession before the action runs.
        /// </summary>
        private bool IsValidSession(string id)
        {
            WebSession userSession = SessionHelper.ValidateSession(id);
            if (userSession == null) return false;
            SessionHelper.SetSession(userSession);
            return true;
        }

        /// <summary>
        /// Returns false, meaning no session is needed, when the controller is core, system or
        /// batch, or when the action is one of the listed names, compared in lowercase; every other
        /// route needs a session. Example: action GetPhones lowers to getphones and gives false,
        /// while ClientController.GetSystemsByKeys gives true. Every test runs even after a match,
        /// and a match only ever clears the flag.
        /// </summary>
        private bool MustControlSession(ActionExecutingContext context)
        {
            bool esValidoSession = true;
            if (context.ActionDescriptor.RouteValues["controller"].ToLower() == "core")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["controller"].ToLower() == "system")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["controller"].ToLower() == "batch")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "login")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "logout")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "sendcode")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "validatecode")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "setnewpassword")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "register")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "verify")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "validacioncuit")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "startresetpwd")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "resetpwd")
                esValidoSession = false;
            if (context.ActionDescriptor.RouteValues["action"].ToLower() == "getphones")
                esValidoSession = false;
            return esValidoSession;
        }
    }
}
