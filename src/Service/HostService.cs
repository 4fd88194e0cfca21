/*
 * Works out which deployment the current request host belongs to and picks the email addresses to
 * use for it. A caller stores the host with SetHost; the Is...Environment checks compare it
 * against URL parameters read from WebParametro. The two email methods branch on those checks in a
 * fixed order: development, then QA, then production. Every method except the host accessors
 * clears the inherited error state first and reports failures through SetError instead of
 * throwing, so callers must check the error state after a null or false result.
 */
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Service;
using System;
using System.Linq;

namespace DRAVIRIO.Tickets.API.Service
{
    public class HostService : BaseService
    {
        /// <summary>
        /// Host held per instance. It must be set with SetHost before any environment check, since
        /// every comparison reads it.
        /// </summary>
        private string _host;

        public string GetHost()
        {
            return _host;
        }

        public void SetHost(string host)
        {
            _host = host;
        }

        public bool IsDevelopmentEnvironment()
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                var parametro = _context.WebParametro.Where(x => x.Codigo.Equals("DEVURL")).FirstOrDefault()?.Valor.Replace("https://", "").Replace("http://", "").TrimEnd('/');
                return _host == parametro;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return false;
            }
        }

        public bool IsQAEnvironment()
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                var parametro = _context.WebParametro.Where(x => x.Codigo.Equals("QAURL")).FirstOrDefault()?.Valor.Replace("https://", "").Replace("http://", "").TrimEnd('/');
                return _host == parametro;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return false;
            }
        }

        public bool IsProductionEnvironment()
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                var parametro = _context.WebParametro.Where(x => x.Codigo.Equals("PRODURL")).FirstOrDefault()?.Valor.Replace("https://", "").Replace("http://", "").TrimEnd('/');
                return _host == parametro;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return false;
            }
        }

        public string? GetTestEmailsByHost()
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                string? emailTest = null;
                // Each Is...Environment call opens its own context and clears the error state
                // again, so only an error from the last check tried survives. The first check that
                // matches wins.
                if (IsDevelopmentEnvironment())
                {
                    // A missing email row makes the Valor access throw, which lands in the catch
                    // below and yields null.
                    emailTest = _context.WebParametro.Where(x => x.Codigo.Equals("DEVEMAILS")).FirstOrDefault().Valor;
                }
                else if (IsQAEnvironment())
                {
                    emailTest = _context.WebParametro.Where(x => x.Codigo.Equals("QAEMAILS")).FirstOrDefault().Valor;
                }
                else if (IsProductionEnvironment())
                {
                    emailTest = _context.WebParametro.Where(x => x.Codigo.Equals("PRODEMAILS")).FirstOrDefault().Valor;
                }
                else
                {
                    // No environment matched, so the result stays null and the
                    // environment-not-found error is set.
                    SetError(Errors.ERR_ENVIRONMENT_NOT_FOUND_CODE, Errors.ERR_ENVIRONMENT_NOT_FOUND_MESSAGE);
                }
                return emailTest;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return null;
            }
        }

        public string? GetTicketEmailsByHost(string? userEmail)
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                string? emailCc = null;
                if (IsDevelopmentEnvironment())
                {
                    emailCc = _context.WebParametro.Where(x => x.Codigo.Equals("DEVEMAILS")).FirstOrDefault().Valor;
                }
                else if (IsQAEnvironment())
                {
                    emailCc = _context.WebParametro.Where(x => x.Codigo.Equals("QAEMAILS")).FirstOrDefault().Valor;
                }
                else if (IsProductionEnvironment())
                {
                    // Only production sends to the caller-supplied address, returned as given,
                    // null included; development and QA send to the configured test addresses
                    // instead.
                    emailCc = userEmail;
                }
                else
                {
                    SetError(Errors.ERR_ENVIRONMENT_NOT_FOUND_CODE, Errors.ERR_ENVIRONMENT_NOT_FOUND_MESSAGE);
                }
                return emailCc;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return null;
            }
        }
    }
}
