/*
 * Handles web support tickets: creating a root ticket or a reply under an existing root matched by
 * pin, keeping each root's attachments in one zip that is stored encrypted on disk, listing root
 * tickets by their state in the CRM tables, closing a ticket and saving a survey rating. AddTicket
 * checks the session user and the optional key and system through CRMService, then builds the row
 * with BuildTicket, saves it, merges the uploaded files into the root's archive and re-encrypts it
 * under a fresh password. Failures are recorded through the shared SetError/HasErrors state rather
 * than thrown to the caller. The list methods apply the same pin, date, system and session-scope
 * filters, then fill display fields on the returned objects without saving them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using DRAVIRIO.Tickets.API.Models.Dto;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;

namespace DRAVIRIO.Tickets.API.Service
{
    public partial class TicketService : BaseService
    {
        #region Public methods

        public void AddTicket(IFormCollection dataCollections)
        {
            // Declared outside the try so the catch can restore the parent's stored zip password
            // after a failed file step.
            WebTicket parentTicket = null;
            string previousZipPwd = null; // clave del padre antes de este cambio, hasta que el zip quede cifrado con la nueva
            try
            {
                // The same helper instance encrypts the password kept in the database and encrypts
                // or decrypts the attachment file.
                var valdeLioDecript2Helper = new VALDELIODecript2Helper();

                // Names the archive files: it starts as the new ticket's id and is replaced by the
                // parent's id for replies, so every reply's attachments land in the root's
                // archive.
                long parentTicketId;

                // The plain value encrypts the .cif file; only its Encriptar128 form is written to
                // ticket rows.
                string newClaveEncriptada = PinGenerator(10); //  clave encriptada que va en base2 (archivo encriptado con pbe y esta clave guardada en base2)
                // Filled only for replies, with the plain password that decrypts the archive as it
                // exists before this call.
                string zipFilePassword = "";
                // The file count decides two things below: whether the parent's password is
                // rotated and whether the archive is touched at all.
                var files = dataCollections.Files.GetFiles("files");

                using (var dataContext = new DataContext())
                {
                    // An empty pin makes BuildTicket generate one; a pin that matches a root makes
                    // this a reply; a pin that matches no root creates a new root that keeps the
                    // posted pin.
                    var pin = (string) dataCollections["pin"];

                    QSACRMModulo modulo = null;
                    // The posted id is a client-module id; the join maps it to its module. If it
                    // does not parse or matches nothing, modulo stays null, which counts as
                    // missing for a root and means "inherit" for a reply.
                    if (int.TryParse(dataCollections["moduloId"], out int moduloId) &&
                        !string.IsNullOrEmpty(dataCollections["moduloId"]))
                    {
                       // Projects into a new untracked object carrying only the four columns
                       // BuildTicket and later code read.
                       modulo = (from cm in dataContext.QSACRMClienteModulo
                            join c in dataContext.QSACRMModulo on
                            cm.RegisQSACRMMod equals c.RegisQSACRMMod
                            where cm.RegisQSACRMCliMod == moduloId
                            select new QSACRMModulo
                            {
                                RegisQSACRMMod = c.RegisQSACRMMod,
                                DescripcionQSACRMMod = c.DescripcionQSACRMMod,
                                IndexQSACRMMod = c.IndexQSACRMMod,
                                SistemaQSACRMMod = c.SistemaQSACRMMod
                            }).FirstOrDefault();
                    }

                    // Busco si es hijo.
                    parentTicket = dataContext.WebTicket.AsNoTracking().Where(wt =>
                            wt.Pin.Equals(pin) && wt.ParentId == null)
                        .FirstOrDefault();

                    // Solo se responde un ticket del alcance de la sesion.
                    if (parentTicket != null && !GetScopeUserIds(dataContext).Contains(parentTicket.UsuarioId))
                    {
                        // A root outside the session's scope is reported exactly like an unknown
                        // ticket, so the caller cannot tell the two apart.
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return;
                    }

                    // Busco el usuario
                    var usuario = dataContext.WebUsuarios.FirstOrDefault(x => x.Id == SessionHelper.GetUserId());
                    
                    // A missing user stops the request; the key checks below run only when a
                    // non-blank llave was posted.
                    if (usuario != null)
                    {
                        // Validaciones pre-alta
                        if (dataCollections["llave"].ToString().Trim() != "") // solo si envio llave, valido. 
                        {
                            // The key must be in the user's key list and the posted system must be
                            // among that key's systems, each failure giving its own error code.
                            CRMService crmService = new CRMService();
                            // Valido si esa llave esta asociada.
                            List<string> xml = crmService.GetKeyList(usuario);
                            // A null list means the user's keys could not be obtained, reported as
                            // key not found.
                            if (xml != null)
                            {
                                // Exact, case-sensitive string match against the posted key.
                                var keyResult = xml.FirstOrDefault(x => x == dataCollections["llave"]);
                                if (keyResult != null)
                                {
                                    // validar si el sistema pertenece a la llave.
                                    List<QSACRMSistema> qsacrmSistemas = crmService.GetSystems(dataCollections["llave"]);
                                    if (qsacrmSistemas != null)
                                    {
                                        // long.Parse throws on an absent or non-numeric sisid;
                                        // that lands in the outer catch and is reported as an
                                        // unexpected error.
                                        var qsacrmSistema = qsacrmSistemas.FirstOrDefault(x =>
                                            x.Id == long.Parse(dataCollections["sisid"]));
                                        if (qsacrmSistema == null)
                                        {
                                            SetError(Errors.ERR_SYSTEM_NOT_BELONGS_CLIENT_CODE,
                                                Errors.ERR_SYSTEM_NOT_BELONGS_CLIENT_MESSAGE);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        SetError(Errors.ERR_SYSTEMS_BEYKEY_NOTFOUND_CODE, Errors.ERR_SYSTEMS_BEYKEY_NOTFOUND_MESSAGE);
                                        return;
                                    }
                                }
                                else
                                {
                                    SetError(Errors.ERR_KEY_NOT_BELONGS_CLIENT_CODE, Errors.ERR_KEY_NOT_BELONGS_CLIENT_MESSAGE);
                                    return;
                                }
                            }
                            else
                            {
                                SetError(Errors.ERR_KEY_NOTFOUND_CODE, Errors.ERR_KEY_NOTFOUND_MESSAGE);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // No user row for the session id.
                        SetError(Errors.ERR_VERIFY_ID_NOTFOUND_CODE, Errors.ERR_VERIFY_ID_NOTFOUND_MESSAGE);
                        return;
                    }


                    // Construyo el ticket
                    WebTicket newTicket = BuildTicket(parentTicket, dataCollections, pin, modulo,
                        valdeLioDecript2Helper.Encriptar128(newClaveEncriptada));

                    // BuildTicket reports every missing field through Fail instead of throwing, so
                    // the object is fully built first and this check stops before anything is
                    // saved.
                    if (HasErrors()) return;

                    if (parentTicket != null)
                    {
                        // A stored value of exactly 20 characters goes through Desencriptar128 to
                        // get the plain password; any other length is used as stored.
                        zipFilePassword = parentTicket.ZipPwd?.Length == 20 ? valdeLioDecript2Helper.Desencriptar128(parentTicket.ZipPwd) : parentTicket.ZipPwd; //que siempre el padre tenga encriptada los 20 bits
                        // Kept so the catch can put this value back if the archive is not
                        // re-encrypted with the new password.
                        previousZipPwd = parentTicket.ZipPwd;
                        // The password rotates only when files arrive, because only then is the
                        // whole archive re-encrypted with newClaveEncriptada; without files the
                        // archive is untouched and the old password stays valid.
                        parentTicket.ZipPwd = files.Count > 0 ? valdeLioDecript2Helper.Encriptar128(newClaveEncriptada) : parentTicket.ZipPwd; //que siempre el padre tenga encriptada los 20 bits
                        // Actualizar en tabla WebTicket la nueva ClaveZip de este cambios de ticket
                        newTicket.ZipPwd = parentTicket.ZipPwd;
                        
                        // The parent was read with AsNoTracking, so it must be attached by setting
                        // its state; Modified writes every column.
                        dataContext.Entry(parentTicket).State = EntityState.Modified;
                        // Saved before any file work; if that work throws, the catch reverts this
                        // change.
                        dataContext.SaveChanges();
                    }

                    // Saving fills in the new ticket's Id, which is read right after.
                    dataContext.Add(newTicket);
                    dataContext.SaveChanges();
                    
                    // For a root ticket this id names the archive; for a reply it is overwritten
                    // below by the parent's id.
                    parentTicketId = newTicket.Id;
                }

                // Without uploads no archive file is created, read or rewritten.
                if (files.Count > 0)
                {
                    // Replies reuse the root's id, so the root has a single archive.
                    if (parentTicket != null)
                        parentTicketId = parentTicket.Id;
                    
                    // The configured folder is concatenated directly between wwwroot and the id,
                    // so any separator has to be in the setting itself; for id 42 the names end in
                    // "42.zip" (plain) and "42.cif" (encrypted).
                    var wwwrootDir =
                        Directory.GetCurrentDirectory() + "/wwwroot/";
                    // The plain zip written here is the working copy that the encryption step
                    // reads or fills.
                    var pathDestinoZipEnc = wwwrootDir + ConfigurationManager.AppSetting["wwwroot"] +
                                            $"{parentTicketId}" + ".zip"; //carpeta destino
                    var pathDestino = wwwrootDir + ConfigurationManager.AppSetting["wwwroot"] + $"{parentTicketId}" +
                                      ".cif"; //carpeta destino

                    // An existing .cif is decrypted to the .zip with the old password, the new
                    // files are appended and the result is encrypted again with the new one.
                    if (File.Exists(pathDestino))
                    {
                        // Hay que desenciptar el cif y actualizar el zip con los nuevos adjuntos.
                        // Desencripto
                        valdeLioDecript2Helper.EncryptOrDecryptFile256(pathDestinoZipEnc, pathDestino, zipFilePassword, VALDELIODecript2Helper.CryptoAction.ActionDecrypt);
                        
                        using ZipFile zFile = new ZipFile(pathDestinoZipEnc);
                        // Each upload gets its own BeginUpdate/CommitUpdate pair, so the archive
                        // is rewritten once per file.
                        foreach (var file in files)
                        {
                            using (var itemOutStream = new MemoryStream())
                            {
                                zFile.BeginUpdate();
                                
                                // The whole upload is buffered in memory before it is added.
                                file.CopyTo(itemOutStream);
                                
                                // The wrapper is handed to ZipFile.Add as the entry's data source.
                                var sds = new CustomStaticDataSource();
                                sds.SetStream(itemOutStream);
                                
                                // The entry takes the client-supplied file name as is.
                                var ze = new ZipEntry(file.FileName);
                                zFile.Add(sds, ze);
                                
                                zFile.CommitUpdate();
                            }
                        }
                        // Closing releases the zip file before it is read for encryption.
                        zFile.Close();
                        // Encrypted with the same new password whose Encriptar128 form was stored
                        // on the parent and on this reply.
                        valdeLioDecript2Helper.EncryptOrDecryptFile256(pathDestinoZipEnc, pathDestino, newClaveEncriptada, VALDELIODecript2Helper.CryptoAction.ActionEncrypt);
                    }
                    else
                    {
                        // No archive yet: a new zip is written from scratch with every upload.
                        using (ZipOutputStream zipStream =
                            new ZipOutputStream(System.IO.File.Create(pathDestinoZipEnc)))
                        {
                            foreach (var fileToZip in files)
                            {
                                using (var itemOutStream = new MemoryStream())
                                {
                                    // Each upload is copied to memory so its bytes can be written
                                    // after the entry header.
                                    fileToZip.CopyTo(itemOutStream);

                                    byte[] dataBytes =
                                        itemOutStream.ToArray(); // Data is bytes, which is your data

                                    var fileName = fileToZip.FileName;
                                    var ze = new ZipEntry(fileName);
                                    // PutNextEntry must come before Write so the bytes belong to
                                    // this entry.
                                    zipStream.PutNextEntry(ze);

                                    zipStream.Write(dataBytes, 0, dataBytes.Length);
                                }
                            }

                            // Finish writes the zip directory and Close flushes and closes the
                            // file, which must happen before the zip is read for encryption.
                            zipStream.Finish();
                            zipStream.Close();

                            // For a root this password matches the ZipPwd set by BuildTicket; for
                            // a reply it matches the parent's rotated value.
                            valdeLioDecript2Helper.EncryptOrDecryptFile256(pathDestinoZipEnc, pathDestino, newClaveEncriptada,
                                VALDELIODecript2Helper.CryptoAction.ActionEncrypt);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // El zip no quedo cifrado con la clave nueva: el padre vuelve a la anterior.
                if (previousZipPwd != null && previousZipPwd != parentTicket.ZipPwd)
                {
                    // Runs only when a reply rotated the parent's password and a later step threw;
                    // a new context is used because the one in the try has been disposed.
                    using var dataContext = new DataContext();
                    parentTicket.ZipPwd = previousZipPwd;
                    dataContext.Entry(parentTicket).State = EntityState.Modified;
                    dataContext.SaveChanges();
                }
                // The exception text is appended to the stored message.
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message);
            }
        }

        /// <summary>
        /// With a parent, only Texto is required; key, system, subject and module fall back to the
        /// parent's values, the reply keeps the parent's pin, ParentId and UsuarioId, so it belongs
        /// to the root's owner, and ZipPwd is left for AddTicket to copy from the parent.
        /// </summary>
        private WebTicket BuildTicket(WebTicket? parentTicket, IFormCollection dataCollections, string pin,
            QSACRMModulo modulo, string newEncryptedZipPwd)
        {
            // A root needs llave, sisid, sisdesc, asunto, texto and a module; each missing one
            // calls Fail, whose "0" keeps the expression valid. Only a sisid of exactly "0" goes
            // through Fail, since other bad values make long.Parse throw. A missing module calls
            // Fail twice, once for each module field. Without a posted pin, a 6-character
            // upper-cased one is generated. DtDeleted and UltimaRespuesta start at a fixed early
            // date.
            if (parentTicket == null)
            {
                // Creando nuevo root ticket
                return new WebTicket
                {
                    Llave = string.IsNullOrEmpty(dataCollections["llave"])
                        ? Fail("LLave")
                        : dataCollections["llave"],
                    SisId = long.Parse(dataCollections["sisid"] == "0" ? Fail("SisId") : dataCollections["sisid"]),
                    SisDesc = string.IsNullOrEmpty(dataCollections["sisdesc"])
                        ? Fail("SisDesc")
                        : dataCollections["sisdesc"],
                    Asunto = string.IsNullOrEmpty(dataCollections["asunto"])
                        ? Fail("Asunto")
                        : dataCollections["asunto"],
                    Texto = string.IsNullOrEmpty(dataCollections["texto"])
                        ? Fail("Texto")
                        : dataCollections["texto"],
                    // Head asignados al webticket
                    UsuarioId = SessionHelper.GetUserId(),
                    Pin = string.IsNullOrEmpty(pin) ? PinGenerator(6).ToUpper() : pin,
                    Leido = false,
                    DtCreated = DateTime.Now,
                    DtDeleted = new DateTime(2000, 1, 1),
                    ParentId = null,
                    UltimaRespuesta = new DateTime(2000, 1, 1),
                    ModuloId = modulo == null ? int.Parse(Fail("ModuloId")) : modulo.RegisQSACRMMod,
                    ModuloDesc = modulo == null ? (string) Fail("ModuloId") : modulo.DescripcionQSACRMMod,
                    ZipPwd = newEncryptedZipPwd
                };
            }
            else
            {
                // Actualizando ticket existente (creando child ticket)
                return new WebTicket
                {
                    Llave = string.IsNullOrEmpty(dataCollections["llave"])
                        ? parentTicket.Llave
                        : dataCollections["llave"],
                    SisId = string.IsNullOrEmpty(dataCollections["sisid"])
                        ? parentTicket.SisId
                        : long.Parse(dataCollections["sisid"]),
                    SisDesc = string.IsNullOrEmpty(dataCollections["sisdesc"])
                        ? parentTicket.SisDesc
                        : dataCollections["sisdesc"],
                    Asunto = string.IsNullOrEmpty(dataCollections["asunto"])
                        ? parentTicket.Asunto
                        : dataCollections["asunto"],
                    Texto = string.IsNullOrEmpty(dataCollections["texto"])
                        ? Fail("Texto")
                        : dataCollections["texto"],
                    // Head asignados al webticket
                    UsuarioId = parentTicket.UsuarioId,
                    Pin = pin,
                    Leido = false,
                    DtCreated = DateTime.Now,
                    DtDeleted = new DateTime(2000, 1, 1),
                    ParentId = parentTicket.Id,
                    UltimaRespuesta = new DateTime(2000, 1, 1),
                    ModuloId = modulo == null ? parentTicket.ModuloId : modulo.RegisQSACRMMod,
                    ModuloDesc = modulo == null ? parentTicket.ModuloDesc : modulo.DescripcionQSACRMMod
                };
            }
        }

        /// <summary>
        /// Records an incomplete-data error naming the field and the session user, then returns "0"
        /// so numeric fields still parse and building continues; every missing field is reported
        /// before AddTicket checks HasErrors.
        /// </summary>
        private StringValues Fail(string value)
        {
            SetError(Errors.ERR_INCOMPLETE_DATA_CODE, Errors.ERR_INCOMPLETE_DATA_MESSAGE + $": {value} >UserId: {SessionHelper.GetUserId()}");
            return "0";
        }


        /// <summary>
        /// Each character is drawn from the 63-symbol set (10 digits, 27 upper-case letters with Ñ,
        /// 26 lower-case) using the cryptographic generator, whose bound is exclusive so indices
        /// run 0 to 62; a 6-character pin has 63^6, about 62.5 billion, values.
        /// </summary>
        private string PinGenerator(int length)
        {
            const string chars = "1234567890ABCDEFGHIJKLMNÑOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var builder = new StringBuilder(length);

            for (var i = 0; i < length; i++)
            {
                builder.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns in-scope root tickets that no CRM header references by pin, newest first,
        /// filtered by optional pin substring, creation dates and system.
        /// </summary>
        public List<WebTicket> GetUnassignedTickets(string? pin, DateTime? fechaDesde, DateTime? fechaHasta,
            string? sistema)
        {
            using (var context = new DataContext())
            {
                IQueryable<WebTicket> query = context.WebTicket;
                // Substring match, so "AB" also matches pins such as "XABC".
                if (pin != "" && pin != null)
                {
                    query = query.Where(wt =>
                        wt.Pin.Contains(pin));
                }

                // Both bounds are inclusive and compared as given, so an upper date at midnight
                // leaves out later tickets from that day.
                if (fechaDesde.HasValue && fechaHasta.HasValue)
                {
                    query = query.Where(wt =>
                        wt.DtCreated >= fechaDesde && wt.DtCreated <= fechaHasta);
                }
                else if (fechaDesde.HasValue)
                {
                    query = query.Where(wt =>
                        wt.DtCreated >= fechaDesde);
                }
                else if (fechaHasta.HasValue)
                {
                    query = query.Where(wt =>
                        wt.DtCreated <= fechaHasta);
                }

                if (sistema != "" && sistema != null)
                {
                    // A non-numeric sistema makes the conversion throw; this method has no catch.
                    query = query.Where(wt =>
                        wt.SisId == Convert.ToInt32(sistema));
                }

                var usuarios = GetScopeUserIds(context);
                // The subquery drops every ticket whose pin already has a CRM header, and the
                // scope list limits rows to users the session may see.
                List<WebTicket> list = query.Where(wt => wt.ParentId == null
                                                         && usuarios.Contains(wt.UsuarioId)
                                                         && !context.QSACRMTicketCab.Any(tc => tc.PIN_WT == wt.Pin))
                    .OrderByDescending(wt => wt.DtCreated)
                    .ToList();


                if (list != null)
                {
                    // The loop changes only the returned objects; nothing is saved, so
                    // UltimaRespuesta and Email are display values.
                    foreach (var ticket in list)
                    {
                        // With a header, the last response is the latest detail date not in state
                        // 11 when it is later than creation; with no header it is the creation
                        // date.
                        var QSACRMTicket = context.QSACRMTicketCab.Where(tc =>
                                tc.PIN_WT == ticket.Pin)
                            .FirstOrDefault();
                        var childTickets = new List<QSACRMTicketDet>();
                        if (QSACRMTicket != null)
                            childTickets = context.QSACRMTicketDet.Where(td =>
                                    td.Regis_QSACRMTktCab == QSACRMTicket.Regis_QSACRMTktCab 
                                    && td.Regis_QSACRMTktEstado != 11)
                                .OrderBy(td => td.FechaResp_QSACRMTktDet).ToList();
                        else
                            childTickets = null;
                        if (childTickets != null)
                        {
                            var latestChild = childTickets.OrderByDescending(t => t.FechaResp_QSACRMTktDet)
                                .FirstOrDefault();
                            // Only a response later than creation replaces the stored value.
                            if (latestChild.FechaResp_QSACRMTktDet > ticket.DtCreated)
                            {
                                ticket.UltimaRespuesta = latestChild.FechaResp_QSACRMTktDet;
                            }
                        }
                        else
                        {
                            ticket.UltimaRespuesta = ticket.DtCreated;
                        }

                        // One user lookup per ticket; without a match Email keeps its loaded
                        // value.
                        var usuarioAsociado = context.WebUsuarios.FirstOrDefault(x => x.Id == ticket.UsuarioId);
                        if (usuarioAsociado != null)
                        {
                            ticket.Email = usuarioAsociado.Email;
                        }
                    }

                    return list;
                }


                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE +
                              $" No se pudo obtener lista >UsuarioId: {SessionHelper.GetUserId()}");
                return null;
            }
        }

        /// <summary>
        /// Root web tickets that the CRM has taken, closed or still open, with the lists' filters
        /// and the session's scope, newest first.
        /// </summary>
        private List<WebTicket> GetTicketsInCrm(bool cerrados, string pin, string? numeroTicket, DateTime? fechaDesde, DateTime? fechaHasta,
            string? sistema)
        {
            // Only the ticket objects are returned; GetClosedTickets reloads header data in its
            // own context.
            using (var context = new DataContext())
            {
                // The join keeps roots that have a header, and comparing "has a closing date" with
                // cerrados picks closed or open ones; several headers with one pin would repeat
                // the ticket.
                var query = from WebTicket in context.WebTicket
                    join TicketCab in context.QSACRMTicketCab
                        on WebTicket.Pin equals TicketCab.PIN_WT
                    where WebTicket.ParentId == null && (TicketCab.FechaCierre_QSACRMTktCab != null) == cerrados
                    select new
                    {
                        WebTicket,
                        TicketCab
                    };
                // Same pin, date and system filters as GetUnassignedTickets.
                if (pin != "" && pin != null)
                {
                    query = query.Where(x => x.WebTicket.Pin.Contains(pin));
                }

                if (fechaDesde.HasValue && fechaHasta.HasValue)
                {
                    query = query.Where(x => x.WebTicket.DtCreated >= fechaDesde && x.WebTicket.DtCreated <= fechaHasta);
                }
                else if (fechaDesde.HasValue)
                {
                    query = query.Where(x => x.WebTicket.DtCreated >= fechaDesde);
                }
                else if (fechaHasta.HasValue)
                {
                    query = query.Where(x => x.WebTicket.DtCreated <= fechaHasta);
                }

                if (sistema != "" && sistema != null)
                {
                    query = query.Where(x => x.WebTicket.SisId == Convert.ToInt32(sistema));
                }

                if (numeroTicket != "" && numeroTicket != null)
                {
                    // Matches the CRM ticket number; a non-numeric value makes the conversion
                    // throw.
                    query = query.Where(x => x.TicketCab.Numero_QSACRMTktCab == Convert.ToInt32(numeroTicket));
                }

                var usuarios = GetScopeUserIds(context);
                // Scope is applied last, on the user who owns the web ticket.
                query = query.Where(x => usuarios.Contains(x.WebTicket.UsuarioId));

                List<WebTicket> list = new List<WebTicket>();
                // Ordered newest first before the query runs; the header half of each pair is
                // dropped.
                query = query.OrderByDescending(x => x.WebTicket.DtCreated);
                var resultList = query.ToList();
                
                foreach (var item in resultList)
                {
                    list.Add(item.WebTicket);
                }

                return list;
            }
        }

        public List<WebTicket> GetClosedTickets(string pin, string? numeroTicket, DateTime? fechaDesde, DateTime? fechaHasta,
            string? sistema)
        {
            using (var context = new DataContext())
            {
                // The list comes from another context, so these tickets are detached and changes
                // made here are not saved.
                List<WebTicket> list = GetTicketsInCrm(true, pin, numeroTicket, fechaDesde, fechaHasta, sistema);
                
                if (list != null)
                {
                    foreach (var ticket in list)
                    {
                        // Takes the first header with the ticket's pin; the join in
                        // GetTicketsInCrm guarantees one exists.
                        var QSACRMTicket = context.QSACRMTicketCab.Where(tc =>
                                tc.PIN_WT == ticket.Pin)
                            .FirstOrDefault();
                        // Looks up the status name; without a match Estado keeps its loaded value.
                        var nameStatus = context.QSACRMTicketEstado
                            .Where(te => te.Regis_QSACRMTktEstado == QSACRMTicket.Regis_QSACRMTktEstado).FirstOrDefault();
                        ticket.Numero_QSACRMTktCab = QSACRMTicket.Numero_QSACRMTktCab;
                        if (nameStatus != null)
                        {
                            ticket.Estado = nameStatus.Estado_QSACRMTktEstado;
                        }

                        // Closed tickets were selected by a non-null closing date, so this shows
                        // the closing time as the last response.
                        ticket.UltimaRespuesta = Convert.ToDateTime(QSACRMTicket.FechaCierre_QSACRMTktCab);

                        var usuarioAsociado = context.WebUsuarios.FirstOrDefault(x => x.Id == ticket.UsuarioId);
                        if (usuarioAsociado != null)
                        {
                            ticket.Email = usuarioAsociado.Email;
                        }
                    }

                    return list;
                }

                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE +
                              $" No se pudo obtener lista >UsuarioId: {SessionHelper.GetUserId()}");
                return null;
            }
        }

        /// <summary>
        /// Clears earlier errors so the result reflects only this call.
        /// </summary>
        public bool CloseTicketById(int id)
        {
            ClearErrors();
            try
            {
                using (var context = new DataContext())
                {
                    // A null result, meaning no root ticket in scope for this id, is reported and
                    // the method returns false.
                    var webTicket = FindRootTicketInScope(context, id);
                    if (webTicket == null)
                    {
                        SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor:  No se encontró el Ticket.");
                        return false;
                    }
                    
                    var QSACRMTicket = context.QSACRMTicketCab.Where(tc =>
                            tc.PIN_WT == webTicket.Pin)
                        .FirstOrDefault();
 
                    if (QSACRMTicket == null)
                    {
                        SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor:  No se encontró el Ticket.");
                        return false;
                    }
                    
                    // A ticket already flagged closed is rejected; GetTicketsInCrm classifies by
                    // closing date, so both fields are set together below.
                    if (QSACRMTicket.Cerrado == true)
                    {
                        SetError(Errors.ERR_CMN_UNEXPECTED_CODE, "Error en servidor:  Ticket cerrado previamente.");
                        return false;
                    }

                    QSACRMTicket.FechaCierre_QSACRMTktCab = DateTime.Now;
                    QSACRMTicket.Cerrado = true;

                    // Update marks every column of the header as modified.
                    context.Update(QSACRMTicket);
                    context.SaveChanges();
                }

                return true;
            }
            catch (Exception)
            {
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + $" No se pudo cerrar ticket >UsuarioId: {SessionHelper.GetUserId()}");
                return false;
            }
        }

        /// <summary>
        /// Each rating must be 1 to 5 inclusive and the comment at most 255 characters or null; the
        /// first failing check sets its own code and returns null before the database is opened.
        /// </summary>
        public WebCalificacion AddSurvey(WebCalificacionDto webCalificacionDto)
        {
            ClearErrors();
            try
            {
                if ((webCalificacionDto.Canales < 1) || (webCalificacionDto.Canales > 5))
                {
                    SetError(Errors.ERR_SUR_INVALID_CHANNELS_CODE, Errors.ERR_SUR_INVALID_CHANNELS_MESSAGE);
                    return null;
                }
                
                if ((webCalificacionDto.Interaccion < 1) || (webCalificacionDto.Interaccion > 5))
                {
                    SetError(Errors.ERR_SUR_INVALID_INTERACTION_CODE, Errors.ERR_SUR_INVALID_INTERACTION_MESSAGE);
                    return null;
                }
                
                if ((webCalificacionDto.TiemposResolucion < 1) || (webCalificacionDto.TiemposResolucion > 5))
                {
                    SetError(Errors.ERR_SUR_INVALID_RESOLUTION_TIME_CODE, Errors.ERR_SUR_INVALID_RESOLUTION_TIME_MESSAGE);
                    return null;
                }

                if ((webCalificacionDto.Satisfaccion < 1) || (webCalificacionDto.Satisfaccion > 5))
                {
                    SetError(Errors.ERR_SUR_INVALID_SATISFACTION_CODE, Errors.ERR_SUR_INVALID_SATISFACTION_MESSAGE);
                    return null;
                }

                if ((webCalificacionDto.Comentario != null) && (webCalificacionDto.Comentario.Length > 255))
                {
                    SetError(Errors.ERR_SUR_INVALID_COMMENT_CODE, Errors.ERR_SUR_INVALID_COMMENT_MESSAGE);
                    return null;
                }

                using (var context = new DataContext())
                {
                    // The ticket is looked up by Id and attached as the navigation property, so
                    // the rating is stored linked to it.
                    var webTicket = context.WebTicket
                        .FirstOrDefault(x => 
                            x.Id == webCalificacionDto.TicketId);
                    if (webTicket == null)
                    {
                        SetError(Errors.ERR_CMN_NOT_FOUND_CODE, Errors.ERR_CMN_NOT_FOUND_MESSAGE);
                        return null;
                    }
                    
                    var webCalificacion = new WebCalificacion
                    {
                        TicketId = webCalificacionDto.TicketId,
                        Canales = webCalificacionDto.Canales,
                        Interaccion = webCalificacionDto.Interaccion,
                        TiemposResolucion = webCalificacionDto.TiemposResolucion,
                        Satisfaccion = webCalificacionDto.Satisfaccion,
                        Comentario = webCalificacionDto.Comentario,
                        DtCreated = DateTime.Now,
                        Ticket = webTicket
                    };
                    context.Add(webCalificacion);
                    context.SaveChanges();

                    // Returns the saved rating, with any key generated by the database filled in.
                    return webCalificacion;
                }
            }
            catch (Exception e)
            {
                // Both the exception and its inner message are appended.
                SetError(Errors.ERR_CMN_UNEXPECTED_CODE, Errors.ERR_CMN_UNEXPECTED_MESSAGE + e.Message + e.InnerException?.Message);
                return null;
            }
        }

        /// <summary>
        /// Classifies a pin by asking, in order, for unassigned, pending and closed tickets and
        /// returning the first group with any match; matching is by pin substring and session
        /// scope, so "AB" can report the group of ticket "XABC". Returns an empty string when
        /// nothing matches or any step throws.
        /// </summary>
        private string CheckGroup(string pin)
        {
            try
            {
                var noAsignados = GetUnassignedTickets(pin, null, null, null);
                if (noAsignados != null)
                {
                    if (noAsignados.Count > 0) return "No asignado";
                }

                var pendientes = GetPendingTickets(pin, null, null, null, null);
                if (pendientes != null)
                {
                    if (pendientes.Count > 0) return "Pendiente";
                }

                var cerrados = GetClosedTickets(pin, null, null, null, null);
                if (cerrados != null)
                {
                    if (cerrados.Count > 0) return "Cerrado";
                }
            }
            catch (Exception)
            {
                return "";
            }

            return "";
        }

        #endregion
    }
}
