/*
 * Manages web user accounts in the DataContext database, using CRMService to turn a Cuit into a
 * client id. It covers self-registration with an emailed four-digit code, marking that code as
 * verified, password reset by emailed code, and listing, reading, adding, updating and deleting
 * users under session role checks. Failures are recorded as an error code and message instead of
 * being thrown. Callers get null, 0, -1 or -2 and must check the error state to tell a failure
 * from an empty result. Each call opens its own DataContext. The only state shared between calls
 * is the static failedResets map, which StartResetPwd clears and ResetPwd counts into.
 */
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace DRAVIRIO.Tickets.API.Service
{
    /// <summary>
    /// Methods that act for a signed-in session run SessionHelper checks first. InSessionScope
    /// narrows a query to the session's client, and FindUser turns a query into a User with its
    /// Role and Empresa.
    /// </summary>
    public class UserService : BaseService
    {
        // Wrong reset codes per email since the last code was sent; at the limit no code is taken.
        private const int MaxResetAttempts = 5;
        /// <summary>
        /// Static, so one map serves every instance and request in the process, and it is lost when
        /// the process restarts. The key is the email string exactly as passed in, so two spellings
        /// of one address count separately.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> failedResets = new ConcurrentDictionary<string, int>();

        #region RESTRICTED  

        /// <summary>
        /// Returns the stored user, re-read from the database, or null with an error set. The order
        /// is: password rules, duplicate email, CRM client lookup, one-CLA-per-client check, insert
        /// of the user, insert of its client contact, then the verification email.
        /// </summary>
        public WebUsuario RegisterUser(UserRegisterDto user)
        {
            ClearErrors();
            WebUsuario registeredUser = null;
            try
            {
                //check if any errors in the request. The properties of the request must meet certain criteria

                if (!user.Clave.Equals(user.ConfirmacionClave) || user.Clave.Length < 8)
                {
                    // Reached when the two passwords differ or the password has fewer than 8
                    // characters, e.g. 7. A null Clave throws on Equals and ends in the generic
                    // catch instead.
                    SetError(Errors.ERR_REG_INVALID_PASS_CODE, Errors.ERR_REG_INVALID_PASS_MESSAGE);
                    return null;
                }
                else
                {
                    using (DataContext context = new DataContext())
                    {
                        // The duplicate check runs before anything is written, so a repeated email
                        // leaves the database untouched.
                        WebUsuario existingUser = context.WebUsuarios.Where(x => x.Email.Equals(user.Email)).FirstOrDefault();

                        if (existingUser != null)
                        {
                            SetError(Errors.ERR_USER_REGISTRED_CODE, Errors.ERR_USER_REGISTRED_MESSAGE);

                            return null;
                        }
                        else
                        {
                            CRMService crmService = new CRMService();

                            // The result is nullable, and a null id still flows into ClienteId
                            // below. A lookup error is copied onto this service and stops
                            // registration.
                            long? regisCli = crmService.GetClientID(user.Cuit);

                            if (crmService.HasErrors())
                            {
                                //we found an error while trying to get the client
                                SetError(crmService.LastError.Code, crmService.LastError.Message);
                                return null;
                            }

                            // If the "CLA" role row is missing, the admin check is skipped and
                            // registration goes on.
                            var adminClienteRole = context.WebRoles.Where(x => x.Codigo.Equals("CLA")).FirstOrDefault();

                            if (adminClienteRole != null)
                            {
                                // Self-registration is refused once the client already has a user
                                // with the CLA role.
                                var clienteAdmin = context.WebUsuarios.Where(x => x.ClienteId == regisCli && x.RoleId == adminClienteRole.Id).FirstOrDefault();

                                if(clienteAdmin != null) {
                                    SetError(Errors.ERR_REG_EXIST_CLA_ADMIN, Errors.ERR_DATA_EXIST_CLA_ADMIN_MESSAGE);
                                    return null;
                                }
                            }


                            //I enforce the "USR" user role in this method, regardless of what is sent in the dto, as the method is only for this general user.
                            var reqUsrRole = context.WebRoles.Where(x => x.Codigo.Equals("USR")).FirstOrDefault();

                            // GetInt32's upper bound is exclusive, so VerifCode is always a
                            // four-digit string from 1000 to 9999. VerifTime stays null until
                            // VerifyUser stamps it.
                            registeredUser = new WebUsuario()
                            {
                                Apellido = user.Apellido,
                                CelularPais = user.CelularPais,
                                Celular = user.CelularPais + user.Celular,
                                ClienteId = regisCli,
                                Email = user.Email,
                                Nombre = user.Nombre,
                                Password = SessionHelper.PasswordHash(user.Clave),
                                RoleId = reqUsrRole.Id,
                                VerifCode = RandomNumberGenerator.GetInt32(1000, 10000).ToString(),
                                VerifTime = null
                            };

                            //write the user creation to the database
                            context.Add(registeredUser);
                            // This first SaveChanges is needed so the database assigns
                            // registeredUser.Id, which the contact row stores. Convert.ToInt32
                            // throws OverflowException for an Id above int.MaxValue.
                            context.SaveChanges();

                            var cliRegis = context.QSACRMCliente.Where(x => x.RegisCli == regisCli).FirstOrDefault();
                            var newCliCont = new QSACRMClienteContacto()
                            {
                                Regis_QSACRMCli = cliRegis.RegisQSACRMCli,
                                Nombre_QSACRMCliCont = user.Nombre + " " + user.Apellido,
                                Email_QSACRMCliCont = user.Email,
                                Interno_QSACRMCliCont = user.Celular,
                                ID_QSACRMWebUsu = Convert.ToInt32(registeredUser.Id)
                            };

                            // The contact row is linked to the client's CRM record through
                            // RegisQSACRMCli.
                            context.Add(newCliCont);
                        }

                        // The second SaveChanges writes the contact row. The user row was already
                        // committed by the first one.
                        context.SaveChanges();

                        //to retrieve data from the new user. always needed for sending verification email
                        var completeUser = context.WebUsuarios.Where(x => x.Email.Equals(user.Email) && x.Password.Equals(SessionHelper.PasswordHash(user.Clave))).FirstOrDefault();

                        //send verification email
                        var emailHelper = new EmailHelper();
                        // completeUser is found by email plus a freshly computed hash of the same
                        // password, so the lookup needs PasswordHash to give the same output for
                        // the same input.
                        emailHelper.SendEmail(completeUser, Constants.EMAIL_REGISTER_USER);

                        return completeUser;                      
                    }
                }
            }
            catch (Exception ex)
            {
                // The null-conditional adds the inner exception's message only when there is one.
                // For SaveChanges failures, Entity Framework usually puts the database's own error
                // in that inner exception.
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message + ex.InnerException?.Message);
            }

            return null;
        }

        /// <summary>
        /// Sets VerifTime only when the given code equals the stored VerifCode. An unknown Id or a
        /// wrong code leaves the row unchanged and records an error.
        /// </summary>
        public void VerifyUser(UserVerifyDto userVerify)
        {
            try
            {
                using (DataContext context = new DataContext())
                {
                    WebUsuario existingUser = context.WebUsuarios.Where(x => x.Id == userVerify.Id).FirstOrDefault();

                    if (existingUser != null)
                    {
                        // The check is plain string equality, so "0123" never matches, because
                        // stored codes start at 1000.
                        if (existingUser.VerifCode != userVerify.Codigo)
                        {
                            SetError(Errors.ERR_VERIFY_REGIS_CODE, Errors.ERR_VERIFY_REGIS_MESSAGE);
                            return;
                        }
                        //remove milliseconds. sql server doesnt store them and value cant be used for later comparison.
                        existingUser.VerifTime = DateTime.Now.AddMilliseconds(-DateTime.Now.Millisecond);
                        context.Update(existingUser);
                        context.SaveChanges();
                    }
                    else
                        SetError(Errors.ERR_VERIFY_ID_NOTFOUND_CODE, Errors.ERR_VERIFY_ID_NOTFOUND_MESSAGE);
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }
        }

        #endregion

        #region UNRESTRICTED

        /// <summary>
        /// Issues a new code, saves it, resets the failure counter, then emails the code. The new
        /// code replaces any earlier one, including an unused registration code.
        /// </summary>
        public void StartResetPwd(string email)
        {
            ClearErrors();

            try
            {
                using (DataContext context = new DataContext())
                {
                    WebUsuario user = context.WebUsuarios.Where(x => x.Email == email).FirstOrDefault();

                    if (user != null)
                    {
                        user.VerifCode = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
                        context.Update(user);
                        context.SaveChanges();
                        // The counter is removed only after the new code is saved, giving a fresh
                        // allowance of MaxResetAttempts against that code.
                        failedResets.TryRemove(email, out _);

                        //if user is found, send rec password email
                        var emailHelper = new EmailHelper();
                        emailHelper.SendEmail(user, Constants.EMAIL_START_CHANGE_PWD);
                    }
                    else
                    {
                        //if user not found, report and exit
                        SetError(Errors.ERR_REG_INVALID_EMAIL, Errors.ERR_DATA_INVALID_EMAIL);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }


        }

        /// <summary>
        /// Checks run in this order: user exists, attempt limit and code, password rules, then save
        /// and send the confirmation email.
        /// </summary>
        public void ResetPwd(string email, string code, string newPassword, string repeatedNewPassword)

        {
            ClearErrors();

            try
            {
                using (DataContext context = new DataContext())
                {
                    WebUsuario user = context.WebUsuarios.Where(x => x.Email == email).FirstOrDefault();

                    if (user != null)
                    {
                        // GetValueOrDefault yields 0 for an email with no entry. With 0 to 4
                        // failures recorded, the code is compared.
                        int failed = failedResets.GetValueOrDefault(email);
                        // After 5 wrong codes the counter is 5, so even the right code is rejected
                        // and the counter keeps rising until StartResetPwd or a successful reset
                        // removes the entry. For example, 5 wrong tries and then the right code
                        // leave the counter at 6.
                        if (failed >= MaxResetAttempts || user.VerifCode != code)
                        {
                            // The counter rises whether the limit or a wrong code caused the
                            // rejection. Both cases report the same error, so the caller cannot
                            // tell them apart.
                            failedResets[email] = failed + 1;
                            SetError(Errors.ERR_VERIFY_REGIS_CODE, Errors.ERR_VERIFY_REGIS_MESSAGE);
                            return;
                        }

                        // Password rules are checked only after the code passed, so a bad new
                        // password does not use up an attempt.
                        if (newPassword != repeatedNewPassword || newPassword.Length < 8)
                        {
                            SetError(Errors.ERR_REG_INVALID_PASS_CODE, Errors.ERR_REG_INVALID_PASS_MESSAGE);
                            return;
                        }

                        user.Password = SessionHelper.PasswordHash(newPassword);
                        //the emailed code serves once
                        user.VerifCode = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
                        context.Update(user);
                        context.SaveChanges();
                        // Removed only after the new password is saved.
                        failedResets.TryRemove(email, out _);

                        var emailHelper = new EmailHelper();
                        emailHelper.SendEmail(user, Constants.EMAIL_CHANGE_PWD);
                    }
                    else
                    {
                        SetError(Errors.ERR_REG_INVALID_EMAIL, Errors.ERR_DATA_INVALID_EMAIL);
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }
        }

        /// <summary>
        /// Returns at most 10 users with their Role and their client as Empresa (null when none
        /// matches). Returns null with an error for USR sessions or on failure. Each filter
        /// argument equal to "" is left off.
        /// </summary>
        public List<User> GetAllUsers(int skip, string roleId, string name, string cuit)
        {
            ClearErrors();

            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return null;
                }

                var session = SessionHelper.CurrentSession;

                using (var context = new DataContext())
                {
                    var users = from usuario in context.WebUsuarios.Include(x => x.Role) select usuario; //btw this command has a weird syntax just so i can include role in the query sent

                    if (roleId != "")
                    {                        
                        // A roleId that is not numeric makes Convert throw, which ends in the
                        // generic error.
                        users = users.Where(x => x.RoleId == Convert.ToInt32(roleId));
                    }

                    if (name != "")
                    {
                        // Matches the text anywhere in either the first name or the last name.
                        users = users.Where(x => x.Nombre.Contains(name) || x.Apellido.Contains(name));
                    }

                    if (cuit != "")
                    {
                        // This is an inner join, so a cuit filter drops users with no matching
                        // client before the CuitCli test.
                        users = users.Join(context.Cliente,
                             usuario => usuario.ClienteId,
                             cliente => cliente.RegisCli,
                              (usuario, cliente) => new User
                              {
                                  Usuario = usuario,
                                  Empresa = cliente
                              }
                          )
                        .Where(x => x.Empresa.CuitCli == cuit)
                        .Select(x => x.Usuario);
                    }

                    // A CLA session sees only users of its own client. ToUpper makes the Tipo
                    // comparison ignore case.
                    if (session.Tipo.ToUpper().Equals("CLA"))
                    {
                        // Read into a local so the query captures a value instead of the session
                        // object.
                        var sessionClienteId = session.Usuario.ClienteId;
                        users = users.Where(x => x.ClienteId == sessionClienteId);
                    }

                    // GroupJoin followed by SelectMany over DefaultIfEmpty is a left outer join,
                    // so users without a client stay in with Empresa null. ToList loads every
                    // matching row before paging.
                    var userWithCli = users.GroupJoin(context.Cliente,
                          q => q.ClienteId,
                          c => c.RegisCli,
                          (q, UsuarioCliente) => new
                          {
                              q,
                              UsuarioCliente
                          }
                        )
                                          .SelectMany(
                                              h => h.UsuarioCliente.DefaultIfEmpty(),
                                              (q, cliente) => new User
                                              {
                                                  Usuario = q.q,
                                                  Empresa = cliente
                                              }
                          ).ToList();

                    /*
                     * only 10 users per pagination index
                     */
                    userWithCli = userWithCli.Skip(skip).Take(10).ToList();

                    // skip counts rows, not pages: skip 20 returns rows 21 to 30. No ordering is
                    // applied, so the rows come in whatever order the query produced.
                    return userWithCli;
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Uses the same filters and CLA scope as GetAllUsers, without the client left join or
        /// paging. Its count matches the rows GetAllUsers pages through as long as each ClienteId
        /// matches at most one Cliente row. A 0 return also means no privilege or an error, so
        /// check the error state.
        /// </summary>
        public int GetAllUsersCount(string roleId, string name, string cuit)
        {
            ClearErrors();

            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return 0;
                }

                var session = SessionHelper.CurrentSession;

                using (var context = new DataContext())
                {
                    var users = from usuario in context.WebUsuarios select usuario;

                    if (roleId != "")
                    {
                        users = users.Where(x => x.RoleId == Convert.ToInt32(roleId));
                    }

                    if (name != "")
                    {
                        users = users.Where(x => x.Nombre.Contains(name) || x.Apellido.Contains(name));
                    }

                    if (cuit != "")
                    {
                        users = users.Join(context.Cliente,
                             usuario => usuario.ClienteId,
                             cliente => cliente.RegisCli,
                              (usuario, cliente) => new
                              {
                                  usuario = usuario,
                                  cliente = cliente
                              }
                          )
                        .Where(x => x.cliente.CuitCli == cuit)
                        .Select(x => x.usuario);
                    }

                    if (session.Tipo.ToUpper().Equals("CLA"))
                    {
                        var sessionClienteId = session.Usuario.ClienteId;
                        users = users.Where(x => x.ClienteId == sessionClienteId);
                    }

                    // Count runs as a single database query, without loading users.
                    return users.Count();
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// A CLA session can read only users of its own client. A user outside that scope is
        /// reported as not found, the same as a missing id.
        /// </summary>
        public User GetUserById(long id)
        {
            ClearErrors();

            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return null;
                }

                using (var context = new DataContext())
                {
                    return FindUser(context, InSessionScope(context.WebUsuarios.Where(x => x.Id == id)));
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The reverse of the other guards: only a USR session may read its own profile here, and
        /// any other session gets the profile error.
        /// </summary>
        public User GetProfile()
        {
            ClearErrors();

            try
            {
                if (!SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_REG_PROFILE, Errors.ERR_DATA_PROFILE);
                    return null;
                }

                using (var context = new DataContext())
                {
                    // The id comes from the session, not from the caller, so no scope filter is
                    // needed.
                    return FindUser(context, context.WebUsuarios.Where(x => x.Id == SessionHelper.GetUserId()));
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The users of the query that the session reaches: a client admin only its client's.
        /// </summary>
        private static IQueryable<WebUsuario> InSessionScope(IQueryable<WebUsuario> users)
        {
            if (!SessionHelper.IsCla())
                return users;

            // Read into a local so the query compares against a plain value, and the filter is
            // appended to the query and runs in the database.
            var sessionClienteId = SessionHelper.CurrentSession.Usuario.ClienteId;
            return users.Where(x => x.ClienteId == sessionClienteId);
        }

        /// <summary>
        /// The first user of the query with its Role, and its Cliente (or null) as Empresa.
        /// </summary>
        private User FindUser(DataContext context, IQueryable<WebUsuario> users)
        {
            // Include loads Role in the same query. The client is fetched below in a second query.
            var usuario = users.Include(x => x.Role).FirstOrDefault();

            if (usuario == null)
            {
                SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                return null;
            }

            return new User
            {
                Usuario = usuario,
                Empresa = context.Cliente.FirstOrDefault(x => x.RegisCli == usuario.ClienteId)
            };
        }

        /// <summary>
        /// Creates a user for an admin session. Missing fields are recorded through Fail, and
        /// nothing is written if any error was recorded. A CLA session is tied to its own client
        /// and cannot grant role 1.
        /// </summary>
        public void Add(UserRegisterDto user)
        {
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return;
                }

                // Checked before the length test so that a null password records a field error
                // instead of throwing on Length.
                if (string.IsNullOrEmpty(user.Clave))
                {
                    Fail("Clave de usuario");
                    return;
                }

                if (user.Clave.Length < 8)
                {
                    SetError(Errors.ERR_REG_INVALID_PASS_CODE, Errors.ERR_REG_INVALID_PASS_MESSAGE);
                    return;
                }


                using (DataContext context = new DataContext())
                {
                    // Any translates to a single existence query.
                    if (context.WebUsuarios.Any(x => x.Email.Equals(user.Email)))
                    {
                        SetError(Errors.ERR_USER_REGISTRED_CODE, Errors.ERR_USER_REGISTRED_MESSAGE);
                        return;
                    }

                    CRMService crmService = new CRMService();

                    long? regisCli = crmService.GetClientID(user.Cuit);

                    if (crmService.HasErrors())
                    {
                        //we found an error while trying to get the client
                        SetError(crmService.LastError.Code, crmService.LastError.Message);
                        return;
                    }

                    if (SessionHelper.IsCla())
                    {
                        // The logged-in user's row is read to get the client the CLA session
                        // belongs to.
                        long loggedId = SessionHelper.GetUserId();
                        var loggedUser = context.WebUsuarios.Where(x => x.Id == loggedId).FirstOrDefault();

                        //Force no change even if the req has a different regisCli value. admins cannot choose another company
                        if (regisCli != loggedUser.ClienteId)
                        {
                            regisCli = loggedUser.ClienteId;
                        }
                    }

                    //check roleId validity
                    if (user.RoleId == 2)
                    {
                        // Only role id 2 is limited to one user per client. The lookup uses
                        // regisCli after the CLA override above.
                        var cliAdmin = context.WebUsuarios.Where(x => x.RoleId == 2 && x.ClienteId == regisCli).FirstOrDefault();

                        if (cliAdmin != null)
                        {
                            SetError(Errors.ERR_REG_EXIST_ADMIN, Errors.ERR_DATA_EXIST_ADMIN_MESSAGE);
                            return;
                        }
                    }

                    // Each invalid field calls Fail, which records an error and returns "0".
                    // Strings then hold "0", and long.Parse("0") gives RoleId 0, but the HasErrors
                    // gate below keeps these placeholders out of the database. Allowed roles are 2
                    // to 3 for a CLA session and 1 to 3 otherwise: a CLA sending 1 fails, anyone
                    // sending 4 fails, and a null RoleId fails.
                    WebUsuario webUser = new WebUsuario()
                    {
                        Apellido = String.IsNullOrEmpty(user.Apellido) ? Fail("Apellido") : user.Apellido,
                        Nombre = String.IsNullOrEmpty(user.Nombre) ? Fail("Nombre") : user.Nombre,
                        ClienteId = regisCli,
                        //a client admin can't give role 1 (global admin)
                        RoleId = user.RoleId.HasValue ? (user.RoleId < (SessionHelper.IsCla() ? 2 : 1) || user.RoleId > 3 ? long.Parse(Fail("RoleId -> entre 1 y 3")) : user.RoleId.Value) : long.Parse(Fail("RoleId -> entre 1 y 3")),
                        Email = String.IsNullOrEmpty(user.Email) ? Fail("Email") : user.Email,
                        CelularPais = user.CelularPais,
                        Celular = user.CelularPais + user.Celular,
                        Password = SessionHelper.PasswordHash(user.Clave),
                        VerifCode = RandomNumberGenerator.GetInt32(1000, 10000).ToString()
                    };

                    // Unlike RegisterUser, the contact row is built before the user has an Id, so
                    // ID_QSACRMWebUsu is left unset.
                    var cliRegis = context.QSACRMCliente.Where(x => x.RegisCli == regisCli).FirstOrDefault();
                    var newCliCont = new QSACRMClienteContacto()
                    {
                        Regis_QSACRMCli = cliRegis.RegisQSACRMCli,
                        Nombre_QSACRMCliCont = user.Nombre + " " + user.Apellido,
                        Email_QSACRMCliCont = user.Email,
                        Interno_QSACRMCliCont = user.Celular
                    };

                    // One SaveChanges writes both rows. Entity Framework Core wraps it in a
                    // transaction, so both rows are inserted or neither.
                    if (!HasErrors())
                    {
                        context.Add(webUser);
                        context.Add(newCliCont);                        
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }
        }

        /// <summary>
        /// Returns "0" so it can sit inside string initializers and inside long.Parse. The return
        /// value is a placeholder, so callers must check HasErrors before using the result.
        /// </summary>
        private string Fail(string campo)
        {
            SetError(Errors.ERR_DATA_INVALID_CODE, Errors.ERR_DATA_INVALID_MESSAGE + campo);
            return "0";
        }

        /// <summary>
        /// Returns the number of rows saved, -1 when the session is USR or on an unexpected error,
        /// and -2 when the user is not found in scope. Empty DTO fields keep the stored values.
        /// </summary>
        public int Update(long id, UserRegisterDto user)
        {
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return -1;
                }

                using (var context = new DataContext())
                {
                    CRMService crmService = new CRMService();
                    // AsNoTracking keeps tempUsr out of the context. Otherwise, attaching webUser
                    // with the same Id through Update would throw because two instances share one
                    // key.
                    WebUsuario tempUsr = InSessionScope(context.WebUsuarios.Where(x => x.Id == id)).AsNoTracking().FirstOrDefault();

                    if (tempUsr == null)
                    {
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return -2;
                    }

                    // A null result keeps the current client, as ClienteId below shows.
                    long? regisCli = crmService.GetClientID(user.Cuit);
                    //as in Add, a client admin cannot choose another company
                    if (SessionHelper.IsCla()) regisCli = tempUsr.ClienteId;

                    // Celular joins the new CelularPais with the new Celular, e.g. "54" and "1234"
                    // give "541234". An out-of-range RoleId silently keeps the old role, unlike
                    // Add, which fails. A new password also issues a new VerifCode, so a pending
                    // reset code stops matching.
                    WebUsuario webUser = new WebUsuario()
                    {
                        Id = id,
                        Nombre = String.IsNullOrEmpty(user.Nombre) ? tempUsr.Nombre : user.Nombre,
                        Apellido = String.IsNullOrEmpty(user.Apellido) ? tempUsr.Apellido : user.Apellido,
                        CelularPais = String.IsNullOrEmpty(user.CelularPais) ? tempUsr.CelularPais : user.CelularPais,
                        Celular = String.IsNullOrEmpty(user.Celular) ? tempUsr.Celular : user.CelularPais + user.Celular,
                        ClienteId = !regisCli.HasValue ? tempUsr.ClienteId : regisCli,
                        Email = String.IsNullOrEmpty(user.Email) ? tempUsr.Email : user.Email,
                        RoleId = user.RoleId.HasValue ? (user.RoleId < (SessionHelper.IsCla() ? 2 : 1) || user.RoleId > 3 ? tempUsr.RoleId : user.RoleId.Value) : tempUsr.RoleId,
                        Password = String.IsNullOrEmpty(user.Clave) ? tempUsr.Password : SessionHelper.PasswordHash(user.Clave),
                        VerifCode = String.IsNullOrEmpty(user.Clave) ? tempUsr.VerifCode : RandomNumberGenerator.GetInt32(1000, 10000).ToString(),
                        VerifTime = tempUsr.VerifTime
                    };

                    // Update marks every property as modified, so all columns are rewritten from
                    // webUser. That is why each field is copied from tempUsr when the DTO leaves
                    // it empty.
                    context.Update(webUser);
                    return context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// Returns the number of rows removed, -1 for a USR session or an unexpected error, and -2
        /// both when the user is not in scope and when the user has tickets. The error code tells
        /// those two cases apart.
        /// </summary>
        public int DeleteUser(long id)
        {
            ClearErrors();

            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return -1;
                }

                using (var context = new DataContext())
                {
                    WebUsuario user = InSessionScope(context.WebUsuarios.Where(x => x.Id == id)).FirstOrDefault();

                    if (user == null)
                    {
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return -2;
                    }

                    // One ticket with this UsuarioId is enough to block the delete.
                    var hasTicket = context.WebTicket.Where(x => x.UsuarioId == id).FirstOrDefault();

                    if (hasTicket != null)
                    {
                        SetError(Errors.ERR_REG_CANNOT_DELETE, Errors.ERR_DATA_DELETE_MESSAGE);
                        return -2;
                    }

                    context.Remove(user);
                    return context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// Only a USR session edits its own row. The role is always kept, and a Cuit pointing to
        /// another client is refused. Otherwise it merges fields the same way Update does and
        /// returns the number of rows saved.
        /// </summary>
        public int UpdateProfile(UserRegisterDto user)
        {
            ClearErrors();
            try
            {
                if (!SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_REG_PROFILE, Errors.ERR_DATA_PROFILE);
                    return -1;
                }

                using (var context = new DataContext())
                {
                    CRMService crmService = new CRMService();

                    // Untracked for the same reason as in Update: webUser is attached later with
                    // the same key.
                    WebUsuario tempUsr = context.WebUsuarios.Where(x => x.Id == SessionHelper.GetUserId()).AsNoTracking().FirstOrDefault();

                    if (tempUsr == null)
                    {
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return -2;
                    }

                    long? regisCli = crmService.GetClientID(user.Cuit);

                    //a user cannot move itself to another company
                    if (regisCli.HasValue && regisCli != tempUsr.ClienteId)
                    {
                        // A Cuit that resolves to the same client, or to nothing, is accepted.
                        // Only a different client is refused, and the result is -1, the same code
                        // an unexpected error gives.
                        SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                        return -1;
                    }

                    // The Id comes from the session, so a user can only overwrite its own row.
                    WebUsuario webUser = new WebUsuario()
                    {
                        Id = SessionHelper.GetUserId(),
                        Nombre = String.IsNullOrEmpty(user.Nombre) ? tempUsr.Nombre : user.Nombre,
                        Apellido = String.IsNullOrEmpty(user.Apellido) ? tempUsr.Apellido : user.Apellido,
                        CelularPais = String.IsNullOrEmpty(user.CelularPais) ? tempUsr.CelularPais : user.CelularPais,
                        Celular = String.IsNullOrEmpty(user.Celular) ? tempUsr.Celular : user.CelularPais + user.Celular,
                        ClienteId = !regisCli.HasValue ? tempUsr.ClienteId : regisCli,
                        Email = String.IsNullOrEmpty(user.Email) ? tempUsr.Email : user.Email,
                        RoleId = tempUsr.RoleId,
                        Password = String.IsNullOrEmpty(user.Clave) ? tempUsr.Password : SessionHelper.PasswordHash(user.Clave),
                        VerifCode = String.IsNullOrEmpty(user.Clave) ? tempUsr.VerifCode : RandomNumberGenerator.GetInt32(1000, 10000).ToString(),
                        VerifTime = tempUsr.VerifTime
                    };

                    context.Update(webUser);
                    return context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
            }

            return -1;
        }

        #endregion       
    }
}
