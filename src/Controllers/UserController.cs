/*
 * Exposes user endpoints for registration, email verification, password reset, paged listing,
 * lookup by id, create, update, delete and the caller's own profile. Each action creates a fresh
 * UserService, calls into it, then asks HasErrors; an error reported by the service is returned as
 * HTTP 200 with LastError in the body, so clients must inspect the ErrorModel rather than the
 * status. Only Update, DeleteUser and UpdateProfile turn a result of -2 with an error into 404.
 * Any exception becomes a 400 whose body carries code 500 and the common unexpected-error prefix
 * followed by the exception message.
 */
using DRAVIRIO.Tickets.API.Mappers;
using DRAVIRIO.Tickets.API.Models;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using DRAVIRIO.Tickets.API.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using DRAVIRIO.Tickets.API.Utils;

namespace DRAVIRIO.Tickets.API.Controllers
{
    /// <summary>
    /// [controller] resolves to the class name without its Controller suffix, so routes start at
    /// api/User; the literal profile segment outranks the {id} template, so GET api/User/profile
    /// reaches GetProfile.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UserController : BaseController
    {
        /// <summary>
        /// An attribute binds to the next declaration, so the blank line does not detach this route
        /// from Register. Errors are checked before mapping, so a failed registration never reaches
        /// ModelsMapper; success returns a tuple of the new id and an empty string.
        /// </summary>
        [HttpPost("register")]

        public IActionResult Register([FromBody] UserRegisterDto userRegisterDto)
        {
            UserService userService = new UserService();
            try
            {
                WebUsuario user = userService.RegisterUser(userRegisterDto);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                WebUsuarioDto userDto = ModelsMapper.MapWebUsuarioToDto(user);
                return Ok(new ApiResponse<Tuple<long?, string>, ErrorModel>(new Tuple<long?, string>(userDto.Id, ""), ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                // The body carries code 500 inside a 400 response, so the HTTP status and the code
                // in the body differ.
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }

        }
        /// <summary>
        /// Success carries only an empty string; whether the verification data matched is learned
        /// from HasErrors, not from an exception.
        /// </summary>
        [HttpPost("verify")]
        public IActionResult Verify([FromBody] UserVerifyDto userVerify)
        {
            UserService userService = new UserService();
            try
            {
                userService.VerifyUser(userVerify);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<string, ErrorModel>("", ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }


        /// <summary>
        /// The email is read from a form field, not a JSON body, so requests must be posted as form
        /// data.
        /// </summary>
        [HttpPost("start-reset-pwd")]
        public IActionResult StartResetPwd([FromForm] string email)
        {
            UserService userService = new UserService();
            try
            {
                userService.StartResetPwd(email);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<string, ErrorModel>("", ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

        /// <summary>
        /// All four form values are passed to the service unchanged; this action makes no checks of
        /// its own.
        /// </summary>
        [HttpPost("reset-pwd")]
        public IActionResult ResetPwd([FromForm] string email,
                [FromForm] string code,
                [FromForm] string newPassword,
                [FromForm] string repeatedNewPassword)
        {
            UserService userService = new UserService();
            try
            {
                userService.ResetPwd(email, code, newPassword, repeatedNewPassword);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<string, ErrorModel>("", ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

        [HttpGet]
        public IActionResult GetAll()
        {
            UserService userService = new UserService();
            try
            {
                // A missing query key yields empty StringValues, whose ToString gives an empty
                // string, so each absent filter becomes empty text.
                string page = Request.Query["page"].ToString() ?? "";
                string role_id = Request.Query["role_id"].ToString() ?? "";
                string name = Request.Query["name"].ToString() ?? "";
                string cuit = Request.Query["cuit"].ToString() ?? "";

                // An absent page means page 1. Convert.ToInt32 throws FormatException on
                // non-numeric text, which lands in the catch as a 400.
                if (page == "") page = "1";
                // The total is counted with the same three filters as the list, so the page count
                // matches the filtered rows.
                int total = userService.GetAllUsersCount(role_id, name,cuit);
                int skip = 0;
                // The page size is fixed at 10: page 3 skips (3 - 1) * 10 = 20 rows. Page 1, 0 or
                // a negative number skips nothing, yet the requested number is still echoed back.
                if (Convert.ToInt32(page) > 1)
                    skip = (Convert.ToInt32(page) - 1) * 10;
                // Rounds the page count up: a total of 23 gives 23 / 10 = 2 plus one for the
                // remainder 3, so 3 pages; 20 gives exactly 2; 0 gives 0.
                double remainer = total % 10;
                int pages = total / 10;
                if (remainer != 0) pages++;
                List<User> lst = userService.GetAllUsers(skip, role_id, name, cuit);

                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }

                // The body fields in order: the current page, the total of matching users, the
                // page count, the mapped items and a no-error marker.
                return Ok(new ApiResponse<Int32, Int32, Int32, List<Item>, ErrorModel>(Convert.ToInt32(page), total, pages,ModelsMapper.MapListUserToItems(lst), ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

        /// <summary>
        /// The id is bound from the route as Int64; with ApiController, a non-numeric segment fails
        /// model binding and gets an automatic 400 before this action runs.
        /// </summary>
        [HttpGet("{id}")]
        public IActionResult GetUserById([FromRoute] Int64 id)
        {
            UserService userService = new UserService();
            try
            {
                User user = userService.GetUserById(id);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<Item, ErrorModel>(ModelsMapper.MapUserToItem(user), ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }


        /// <summary>
        /// Takes the same UserRegisterDto as Register but calls Add and returns only an empty
        /// success payload, without the new id.
        /// </summary>
        [HttpPost]
        public IActionResult Add([FromBody] UserRegisterDto userDto)
        {
            UserService userService = new UserService();
            try
            {
                userService.Add(userDto);
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }

                return Ok(new ApiResponse<string, ErrorModel>("", ErrorModel.NoError()));
            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }
        
        /// <summary>
        /// A result of -2 with an error returns 404; any other error returns 200 with LastError,
        /// and on success the integer result becomes the payload.
        /// </summary>
        [HttpPut("{id}")]
        public IActionResult Update([FromRoute] Int64 id, [FromBody] UserRegisterDto userRegister)
        {
            UserService userService = new UserService();
            try
            {
                int result = userService.Update(id, userRegister);
                if (userService.HasErrors())
                {
                    if (result == -2) return NotFound(new ApiResponse<ErrorModel>(userService.LastError));
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<int, ErrorModel>(result, ErrorModel.NoError()));
            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<int, string>>(new Tuple<int, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

        /// <summary>
        /// Unlike the other actions, the service is created inside try, so a failure while
        /// constructing it also becomes a 400.
        /// </summary>
        [HttpDelete("{id}")]
        public IActionResult DeleteUser([FromRoute] Int64 id)
        {
            try
            {
                UserService userService = new UserService();
                int result = userService.DeleteUser(id);
                if (userService.HasErrors())
                {
                    if (result == -2) return NotFound(new ApiResponse<ErrorModel>(userService.LastError));
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<int, ErrorModel>(result, ErrorModel.NoError()));
            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<int, string>>(new Tuple<int, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }


        /// <summary>
        /// No id is passed in, so UserService.GetProfile decides which user is returned.
        /// </summary>
        [HttpGet("profile")]
        public IActionResult GetProfile()
        {
            UserService userService = new UserService();
            try
            {
                User user = userService.GetProfile();
                if (userService.HasErrors())
                {
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<Item, ErrorModel>(ModelsMapper.MapUserToItem(user), ErrorModel.NoError()));

            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<Int32, string>>(new Tuple<Int32, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

        /// <summary>
        /// Uses the same -2 to 404 mapping as Update, but the target user is chosen by the service
        /// rather than by a route id.
        /// </summary>
        [HttpPut("profile")]
        public IActionResult UpdateProfile([FromBody] UserRegisterDto userRegister)
        {
            UserService userService = new UserService();
            try
            {
                int result = userService.UpdateProfile(userRegister);
                if (userService.HasErrors())
                {
                    if (result == -2) return NotFound(new ApiResponse<ErrorModel>(userService.LastError));
                    return Ok(new ApiResponse<ErrorModel>(userService.LastError));
                }
                return Ok(new ApiResponse<int, ErrorModel>(result, ErrorModel.NoError()));
            }
            catch (Exception ex)
            {
                return BadRequest(new ApiResponse<Tuple<int, string>>(new Tuple<int, string>(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message)));
            }
        }

    }
}
