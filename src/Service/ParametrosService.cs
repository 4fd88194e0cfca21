/*
 * Reads and edits the WebParametro settings table and sends a test email, refusing any caller for
 * which SessionHelper.IsUsr() is true. Failures do not escape these methods: they are recorded
 * through SetError, and the method returns an empty list or nothing, so callers must check the
 * error state after each call. Each database operation opens its own DataContext, which is
 * disposed when the method leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;

namespace DRAVIRIO.Tickets.API.Service
{
    public class ParametrosService : BaseService
    {
        public List<WebParametro> GetParametros()
        {
            // Clears errors left by an earlier call, so the caller sees only this call's outcome.
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, "Usuario sin privilegios");
                    // A refusal returns an empty list rather than null, so only the error state
                    // tells it apart from an empty table.
                    return new List<WebParametro>();
                }
                using var db = new DataContext();
                return db.WebParametro.ToList();
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: "+e.Message);
                return new List<WebParametro>();
            }
        }
        
        public void UpdateParametro(int id, WebParametroDto parametro)
        {
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, "Usuario sin privilegios");
                    return;
                }
                // Only Valor is copied from the DTO, so only Valor is checked; both null and ""
                // are rejected before the database is opened.
                if (string.IsNullOrEmpty(parametro.Valor))
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Valor es obligatorio");
                    return;
                }
                using var db = new DataContext();
                // The row is loaded by id and only its Valor is overwritten; an unknown id leaves
                // the table untouched and reports not found.
                var nuevoParametro = db.WebParametro.FirstOrDefault(x => x.Id == id);
                if (nuevoParametro != null)
                {
                    nuevoParametro.Valor = parametro.Valor;
                    if (!HasErrors())
                    {
                        db.Update(nuevoParametro);
                        db.SaveChanges();
                    }
                }
                else
                {
                    SetError(Errors.ERR_DATA_NOTFOUND_CODE, "No se encontraron registros");
                    return;
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: "+e.Message);
            }
        }

        /// <summary>
        /// No ClearErrors here, so an error left by an earlier call on this instance stays
        /// reported.
        /// </summary>
        public void SendTestEmail(string emails)
        {
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, "Usuario sin privilegios");
                    return;
                }
                EmailHelper mailhelper = new EmailHelper();
                // A WebUsuario that is never saved carries the given address string into
                // EmailHelper.SendEmail, which takes a user rather than an address.
                WebUsuario usr = new WebUsuario { Email = emails };
                mailhelper.SendEmail(usr, Constants.EMAIL_TEST);
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + e.Message);
            }
        }
    }
}
