/*
 * Looks up CRM data for customers, licence keys, systems, modules and country phone entries. Each
 * method opens its own DataContext inside a using block and runs its queries in full before that
 * context is disposed. No state is shared between calls except the error slot inherited from
 * BaseService. On a failing path every method calls SetError and returns null, and that includes
 * any caught exception, whose message goes into the error text. GetModulos takes the customer id
 * from the current session, not from a parameter.
 */
#region NAMESPACES

using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace DRAVIRIO.Tickets.API.Service
{
    public class CRMService : BaseService
    {
        #region METHODS
        /// <summary>
        /// Returns the customer's RegisCli for a CUIT, but only for customers that also have a
        /// QSACRMCliente row, because of the inner join. If a customer has several CRM rows,
        /// FirstOrDefault keeps the first match.
        /// </summary>
        public long? GetClientID(string cuit)
        {
            // Errors are cleared first, so a null result can be paired with the error recorded
            // during this call.
            ClearErrors();
            int regisCli;

            try
            {
                using (DataContext context = new DataContext())
                {
                    // The CUIT matches either as given or with hyphens removed: an input of
                    // "30-123-4" also matches a stored "301234". A stored value that contains
                    // hyphens matches only an input written the same way.
                    regisCli = context.Cliente.Join(context.QSACRMCliente, c => c.RegisCli, q => q.RegisCli, (c, q) => new { c, q })
                                              .Where(h => h.c.CuitCli.Equals(cuit) || h.c.CuitCli.Equals(cuit.Replace("-", "")))
                                              .Select(h => h.c.RegisCli)
                                              .FirstOrDefault();

                    // FirstOrDefault on an int projection yields 0 when nothing matches, so 0 is
                    // read here as "not registered".
                    if (regisCli == 0)
                    {
                        SetError(Errors.ERR_CUIT_NOT_FOUND_CODE, "El cuit no se encuentra registrado como cliente");
                        return null;
                    }

                    return regisCli;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the query is turned into the generic error code, with its
                // message appended, instead of being rethrown.
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Retorna la llave del cliente
        /// </summary>
        public List<string> GetKeyList(WebUsuario webUsuario)
        {
            ClearErrors();
            List<string> keyList = new List<string>();

            try
            {
                using (DataContext context = new DataContext())
                {

                    // Joins the keys to their CRM customer and keeps only the active keys of the
                    // customer whose id is in webUsuario.ClienteId, returning the key numbers.
                    keyList = context.QSACRMClienteLlave.Join(context.QSACRMCliente, l => l.RegisQSACRMCli, c => c.RegisQSACRMCli, (l, c) => new { l, c })
                        .Where(h => h.c.RegisCli == webUsuario.ClienteId && h.l.ActivaQSACRMCliLlav == true)
                        .Select(h => h.l.NroLlaveQSACRMCliLlav)
                        .ToList();

                    // An empty result is reported as an error and returned as null, not as an
                    // empty list.
                    if (keyList.Count > 0 && keyList != null)
                    {
                        return keyList;
                    }
                    else
                    {
                        SetError(Errors.ERR_KEY_NOTFOUND_CODE, "No se encontraron llaves para este cliente");
                        return null;
                    }

                }

            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Here id is the customer's RegisCli. Its first CRM record is looked up, and then every
        /// system linked to that record is returned.
        /// </summary>
        public List<QSACRMSistema> GetSystemsByClient(int id)
        {
            ClearErrors();
            List<QSACRMSistema> sistemas;

            try
            {
                using (DataContext context = new DataContext())
                {
                    var regisQSACRMCli = context.QSACRMCliente.Where(x => x.RegisCli == id).FirstOrDefault();

                    if (regisQSACRMCli != null)
                    {
                        // Grouping on Id and Descripcion returns each system once, even when
                        // several link rows point to it. Unlike GetSystems, no active flag is
                        // checked here.
                        sistemas = context.QSACRMSistema.Join(context.QSACRMClienteSistema, s => s.Id, cs => cs.RegisQSACRMSis, (s, cs) => new { s, cs })
                        .Where(h => h.cs.RegisQSACRMCli == regisQSACRMCli.RegisQSACRMCli)
                        .GroupBy(sis => new { sis.s.Id, sis.s.Descripcion }, h => h.s)
                        .Select(sis => new QSACRMSistema()
                        {
                            Id = sis.Key.Id,
                            Descripcion = sis.Key.Descripcion
                        })
                        .ToList();

                        if (sistemas.Count > 0 && sistemas != null)
                        {
                            return sistemas;
                        }
                    }

                    // Reached both when the customer has no CRM record and when the record has no
                    // linked systems. Both cases share this error code.
                    SetError(Errors.ERR_SYSTEMS_CLIENTID_NOTFOUND_CODE, "No se encontraron clientes para el id dado");
                    return null;
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }

        }
        /// <summary>
        /// The systems actively linked to the licence key whose number is key, each system once.
        /// </summary>
        public List<QSACRMSistema> GetSystems(string key)
        {
            ClearErrors();

            try
            {
                using (DataContext context = new DataContext())
                {
                    // The systems are projected to an anonymous Id/Descripcion pair before
                    // Distinct. Duplicate rows that come from several link rows collapse that way,
                    // and only then are the pairs mapped to QSACRMSistema.
                    var sistemas = (from cs in context.QSACRMClienteSistema
                                    join l in context.QSACRMClienteLlave on cs.RegisQSACRMCliLlav equals l.RegisQSACRMCliLlav
                                    join s in context.QSACRMSistema on cs.RegisQSACRMSis equals s.Id
                                    where l.NroLlaveQSACRMCliLlav == key && cs.ActivoQSACRMCliSis
                                    select new { s.Id, s.Descripcion })
                                    .Distinct()
                                    .Select(s => new QSACRMSistema() { Id = s.Id, Descripcion = s.Descripcion })
                                    .ToList();

                    if (sistemas.Count > 0)
                    {
                        return sistemas;
                    }

                    SetError(Errors.ERR_SYSTEMS_BEYKEY_NOTFOUND_CODE, Errors.ERR_SYSTEMS_BEYKEY_NOTFOUND_MESSAGE);
                    return null;
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Uses the same CUIT lookup as GetClientID but returns the whole Cliente entity, so a
        /// missing match shows up as null instead of 0.
        /// </summary>
        public Cliente GetClientByCuit(string cuit)
        {
            ClearErrors();
            try
            {
                using (DataContext context = new DataContext())
                {
                    var cliente = context.Cliente.Join(context.QSACRMCliente, c => c.RegisCli, q => q.RegisCli, (c, q) => new { c, q })
                                              .Where(h => h.c.CuitCli.Equals(cuit) || h.c.CuitCli.Equals(cuit.Replace("-", "")))
                                              .Select(h => h.c)
                                              .FirstOrDefault();

                    if (cliente == null)
                    {
                        SetError(Errors.ERR_CUIT_NOT_FOUND_CODE, "El cuit no se encuentra registrado como cliente");
                        return null;
                    }

                    return cliente;
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the active modules of the session customer for one system (idSis) under one
        /// licence key number (key), ordered by description.
        /// </summary>
        public List<ModuloDto> GetModulos(string idSis, string key)
        {
            ClearErrors();

            try
            {
                using (DataContext context = new DataContext())
                {
                    // ClienteId is nullable, and .Value throws when it has no value. That
                    // exception falls into the catch below and is reported as an unexpected error.
                    var clienteId = SessionHelper.CurrentSession.Usuario.ClienteId.Value;

                    // idSis must parse as an int. For example, "12" gives res = 12, while "abc"
                    // stops here with the invalid-id error.
                    if (!int.TryParse(idSis, out int res))
                    {
                        SetError(Errors.ERR_MOD_INVALID_ID_CODE, Errors.ERR_MOD_INVALID_ID_MESSAGE);
                        return null;
                    }

                    // Null when the customer has no CRM record: then nothing below matches.
                    var regisQSACRMCli = context.QSACRMCliente.Where(c => c.RegisCli == clienteId).FirstOrDefault()?.RegisQSACRMCli;
                    // Finds the link between this customer and the requested system. Both this
                    // lookup and the key lookup below are scoped to the customer's CRM record.
                    var clienteSistema = context.QSACRMClienteSistema.Where(x => x.RegisQSACRMSis == res && x.RegisQSACRMCli == regisQSACRMCli).FirstOrDefault();
                    // 0 is the fallback system code. It stays 0 when the link or the system is
                    // missing, or when the system's own code is 0.
                    byte QSACRMSis = 0;
                    if (clienteSistema != null)
                    {
                        var sistema = context.QSACRMSistema.Where(x => x.Id == clienteSistema.RegisQSACRMSis).FirstOrDefault();
                        if (sistema != null)
                        {
                            if (sistema.Sistema_QSACRMSis != 0)
                            {
                                QSACRMSis = sistema.Sistema_QSACRMSis;
                            }
                        }
                    }

                    var llave = context.QSACRMClienteLlave.Where(x => x.NroLlaveQSACRMCliLlav == key && x.RegisQSACRMCli == regisQSACRMCli).FirstOrDefault();
                    // idLlave stays 0 when the key number is not found for this customer. In that
                    // case only module links stored with key id 0 can match.
                    int idLlave = 0;
                    if (llave != null)
                    {
                        if (llave.RegisQSACRMCliLlav != 0)
                        {
                            idLlave = llave.RegisQSACRMCliLlav;
                        }
                    }

                    // A module matches when it belongs to the resolved system code or carries 0,
                    // which stands for all systems. For example, with QSACRMSis = 3, modules
                    // tagged 3 and modules tagged 0 are returned. With QSACRMSis = 0, only modules
                    // tagged 0 are returned.
                    var modulos = context.QSACRMClienteModulo.Join(context.QSACRMModulo, cm => cm.RegisQSACRMMod, mod => mod.RegisQSACRMMod, (cm, mod) => new { cm, mod })
                        .Where(h => h.cm.RegisQSACRMCliLlav == idLlave 
                               && (h.mod.SistemaQSACRMMod == QSACRMSis || h.mod.SistemaQSACRMMod == 0)
                               && h.cm.ActivoQSACRMCliMod == true)
                        .OrderBy(h => h.mod.DescripcionQSACRMMod)
                        .Select(h => new ModuloDto() 
                            {
                                Regis_QSACRMCliMod = h.cm.RegisQSACRMCliMod,
                                Modulo = h.mod.DescripcionQSACRMMod
                            }
                        ).ToList();

                    // No matching module is reported as an error with null, not as an empty list.
                    if (modulos.Count == 0 || modulos == null)
                    {
                        SetError(Errors.ERR_MOD_NOTEXIST_CODE, Errors.ERR_MOD_NOTEXIST_MESSAGE);
                        return null;
                    }

                    return modulos;
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns every WebCelularPais row with no filter.
        /// </summary>
        public List<WebCelularPais> GetPhones()
        {
            ClearErrors();
            try
            {
                using (DataContext context = new DataContext())
                {
                    // ToList runs the query while the context is still open, so the returned list
                    // does not depend on the disposed context.
                    return context.WebCelularPaises.ToList();
                }
            }
            catch (Exception ex)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor: " + ex.Message);
                return null;
            }
        }
        #endregion
    }
}
