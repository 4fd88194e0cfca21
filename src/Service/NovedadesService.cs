/*
 * Manages WebNovedad records: create, edit, delete and list them, list the ones not yet expired,
 * and mark one as read. The write methods and the full listing first refuse callers for whom
 * SessionHelper.IsUsr() is true, then validate the DTO, then open a fresh DataContext for the
 * single operation. Each method except ReadNovedad starts by clearing the inherited error state.
 * All methods report problems through SetError, returning false, nothing or an empty list rather
 * than throwing.
 */
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using DRAVIRIO.Tickets.API.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVIRIO.Tickets.API.Service
{
    public class NovedadesService : BaseService
    {
        /// <summary>
        /// Validation stops at the first missing field, checked in the order Titulo, Texto,
        /// Vencimiento, so only one error is reported per call.
        /// </summary>
        public void AddNovedad(WebNovedadDto novedad) {
            ClearErrors();
            try
            {
                //Si es un usuario, no puede acceder a esta función.
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return;
                }

                //Validación de Dto
                if (string.IsNullOrEmpty(novedad.Titulo))
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Titulo es obligatorio");
                    return;
                }
                if (string.IsNullOrEmpty(novedad.Texto))
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Texto es obligatorio");
                    return;
                }
                // An unset Vencimiento, which equals DateTime.MinValue, counts as missing; any
                // other date, past ones included, is accepted.
                if (novedad.Vencimiento == DateTime.MinValue)
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Vencimiento es obligatorio");
                    return;
                }

                // The creation time comes from the server's local clock, and both listings sort by
                // it.
                using var _context = new DataContext();
                //Convertir el Dto en registro de Base de Datos.
                var registro = new WebNovedad()
                {
                    Titulo = novedad.Titulo,
                    Texto = novedad.Texto,
                    Vencimiento = novedad.Vencimiento,
                    DtCreated = DateTime.Now,
                    DtDeleted = new DateTime(2000, 1, 1),
                };
                if (!HasErrors())
                {
                    _context.Add(registro);
                    // Nothing is stored until SaveChanges, so an exception there leaves no record
                    // and is reported by the catch as an unexpected error.
                    _context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
            }
        }

        /// <summary>
        /// Runs the same privilege and field checks as AddNovedad, then overwrites only Titulo,
        /// Texto and Vencimiento. DtCreated and Leida keep their stored values.
        /// </summary>
        public void UpdateNovedad(long id, WebNovedadDto novedad)
        {
            ClearErrors();
            try
            {
                //Si es un usuario, no puede acceder a esta función.
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return;
                }

                //Validación de Dto
                if (string.IsNullOrEmpty(novedad.Titulo))
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Titulo es obligatorio");
                    return;
                }
                if (string.IsNullOrEmpty(novedad.Texto))
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Texto es obligatorio");
                    return;
                }
                if (novedad.Vencimiento == DateTime.MinValue)
                {
                    SetError(Errors.ERR_DATA_INVALID_CODE, "Falta un campo obligatorio. El campo Vencimiento es obligatorio");
                    return;
                }

                using var _context = new DataContext();
                var registro = _context.WebNovedad.FirstOrDefault(x => x.Id == id);
                if (registro != null)
                {
                    //Convertir el Dto en registro de Base de Datos.
                    registro.Titulo = novedad.Titulo;
                    registro.Texto = novedad.Texto;
                    registro.Vencimiento = novedad.Vencimiento;
                    if (!HasErrors())
                    {
                        _context.Update(registro);
                        _context.SaveChanges();
                    }
                }
                else
                {
                    // A missing id is reported with the ERR_DATA_NOTFOUND codes, whereas
                    // DeleteNovedad uses ERR_CMN_NOT_FOUND, so callers matching on codes need
                    // both.
                    SetError(Errors.ERR_DATA_NOTFOUND_CODE, Errors.ERR_DATA_NOTFOUND_MESSAGE);
                    return;
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
            }
        }

        /// <summary>
        /// Removes the row from the table; DtDeleted is not touched. Returns true only after
        /// SaveChanges succeeds.
        /// </summary>
        public bool DeleteNovedad(long id)
        {
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return false;
                }
                using var _context = new DataContext();
                var registro = _context.WebNovedad.Where(x => x.Id == id).FirstOrDefault();
                if (registro == null)
                {
                    SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                    return false;
                }
                _context.Remove(registro);
                _context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Full list for privileged callers, oldest DtCreated first, expired records included.
        /// SetNuevo is called on each record before the list is returned.
        /// </summary>
        public List<WebNovedad> GetNovedades()
        {
            ClearErrors();
            try
            {
                if (SessionHelper.IsUsr())
                {
                    SetError(Errors.ERR_USER_NO_PRIVILEGE_CODE, Errors.ERR_USER_NO_PRIVILEGE_MESSAGE);
                    return new List<WebNovedad>();
                }
                using var _context = new DataContext();
                var registros = _context.WebNovedad.OrderBy(x => x.DtCreated).ToList();
                if (registros != null)
                {
                    foreach (var registro in registros)
                    {
                        registro.SetNuevo();
                    }
                    return registros;
                }
                else
                {
                    return new List<WebNovedad>();
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return new List<WebNovedad>();
            }
        }

        public List<WebNovedad> GetVigentes()
        {
            ClearErrors();
            try
            {
                using var _context = new DataContext();
                // Open to every caller, with no privilege check. Keeps only records whose
                // Vencimiento is strictly later than the current local time, newest first; a
                // record due exactly now is excluded.
                var registros = _context.WebNovedad.Where(x => x.Vencimiento > DateTime.Now).OrderByDescending(x => x.DtCreated).ToList();
                if (registros != null)
                {
                    foreach (var registro in registros)
                    {
                        registro.SetNuevo();
                    }
                    return registros;
                }
                else
                {
                    return new List<WebNovedad>();
                }
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return new List<WebNovedad>();
            }
        }

        /// <summary>
        /// Sets the single Leida flag stored on the record, so marking it read is not tracked per
        /// user. Has no privilege check, and an unknown id returns false without setting an error.
        /// </summary>
        public bool ReadNovedad(long id)
        {
            try
            {
                using var _context = new DataContext();
                var registroActual = _context.WebNovedad.FirstOrDefault(x => x.Id == id);
                if (registroActual != null)
                {
                    registroActual.Leida = true;
                    _context.Update(registroActual);
                    _context.SaveChanges();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
                return false;
            }
        }
    }
}
