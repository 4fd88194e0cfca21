/*
 * Integration tests for the ticket endpoints. Tickets are opened and answered through multipart
 * form posts with files attached. The CRM state is seeded straight into the database through
 * ApiFixture: tickets, cabs, replies and estados. The tests then check how tickets are grouped,
 * filtered, ordered, shown, closed and rated. Attachments are checked by decrypting the ticket's
 * .cif file with its stored ZipPwd and reading the zip entries. Other tests check that a ticket
 * stays within its own user or client, and that a failed attachment write leaves the stored
 * password as it was.
 */
using System.Net;
using System.Text;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.EntityFrameworkCore;

namespace DRAVIRIO.Tickets.API.Tests;

[Collection("api")]
public class TicketTests(ApiFixture api)
{
    /// <summary>
    /// Builds the form fields for a new root ticket; the tests change or remove single entries to
    /// trigger each validation error.
    /// </summary>
    private static Dictionary<string, string> NewTicket(ClientData client, int moduloId) => new()
    {
        ["llave"] = client.Key, ["sisid"] = client.SistemaId.ToString(), ["sisdesc"] = "Sistema", ["moduloId"] = moduloId.ToString(),
        ["asunto"] = "No emite facturas", ["texto"] = "Detalle del problema"
    };

    /// <summary>The files in a ticket's .cif, decrypted with its stored ZipPwd as AddTicket does.</summary>
    private static Dictionary<string, string> Attachments(string cif, string zipPwd)
    {
        // The .cif is copied to a temporary file so that decrypting it never changes the stored
        // file; the decrypted zip goes to a separate path with ".zip" appended.
        string copy = Path.GetTempFileName(), zip = copy + ".zip";
        File.Copy(cif, copy, true);
        var helper = new VALDELIODecript2Helper();
        // The stored ZipPwd is first passed through Desencriptar128, and the result is used as the
        // key for the file decryption, which must report success.
        Assert.True(helper.EncryptOrDecryptFile256(zip, copy, helper.Desencriptar128(zipPwd), VALDELIODecript2Helper.CryptoAction.ActionDecrypt));
        using var zipFile = new ZipFile(zip);
        // Each zip entry is read as text and keyed by its name, so a file name that appears twice
        // in the zip would throw.
        return zipFile.Cast<ZipEntry>().ToDictionary(e => e.Name, e => new StreamReader(zipFile.GetInputStream(e)).ReadToEnd());
    }

    /// <summary>
    /// The ids are kept in reply order, so the assertions that use them check the order as well as
    /// the content.
    /// </summary>
    private static long[] Ids(Reply reply) => reply.Data.EnumerateArray().Select(t => t.GetProperty("Id").GetInt64()).ToArray();

    [Fact]
    public async Task OpenTicketWithAttachmentThenFollowUpWithAnother()
    {
        var client = ApiFixture.AddClient();
        int modulo = ApiFixture.AddModule(client, "Facturación", 1);
        var (user, session) = await api.SignedIn(3, client.ClienteId);

        Assert.Equal(HttpStatusCode.OK, (await api.PostForm("/api/ticket/add", session, NewTicket(client, modulo), ("uno.txt", Encoding.UTF8.GetBytes("primero")))).Status);
        using var db = new DataContext();
        // The user is new, so this must be its only ticket.
        var root = db.WebTicket.Single(t => t.UsuarioId == user.Id);
        Assert.Equal(("No emite facturas", "Facturación", client.Key), (root.Asunto, root.ModuloDesc, root.Llave));
        // The .cif path is the API's working directory, then wwwroot, then the configured wwwroot
        // subfolder, then the ticket id.
        string cif = Path.Combine(api.WorkDir, "wwwroot", ConfigurationManager.AppSetting["wwwroot"], root.Id + ".cif");
        Assert.Equal("primero", Attachments(cif, root.ZipPwd)["uno.txt"]);

        // A follow-up carries only the root's pin and text; the assertions below expect it to take
        // its Pin and ModuloDesc from the root.
        var followUp = new Dictionary<string, string> { ["pin"] = root.Pin, ["texto"] = "Más datos" };
        Assert.Equal(HttpStatusCode.OK, (await api.PostForm("/api/ticket/add", session, followUp, ("dos.txt", Encoding.UTF8.GetBytes("segundo")))).Status);

        var child = db.WebTicket.Single(t => t.ParentId == root.Id);
        Assert.Equal(("Más datos", root.Pin, "Facturación"), (child.Texto, child.Pin, child.ModuloDesc));
        // AsNoTracking is needed because root is already tracked by this context; a tracked query
        // would return that instance with its old ZipPwd instead of the value the API wrote.
        string zipPwd = db.WebTicket.AsNoTracking().Single(t => t.Id == root.Id).ZipPwd;
        // The second attachment is added to the same .cif, and both files must be present
        // afterwards.
        Assert.Equal(new Dictionary<string, string> { ["uno.txt"] = "primero", ["dos.txt"] = "segundo" }, Attachments(cif, zipPwd));

        // Dropping the last byte corrupts the .cif so that the next attachment write fails.
        File.WriteAllBytes(cif, File.ReadAllBytes(cif)[..^1]);
        followUp["texto"] = "Con el archivo dañado";
        Assert.Equal(500, (await api.PostForm("/api/ticket/add", session, followUp, ("tres.txt", Encoding.UTF8.GetBytes("tercero")))).Code);
        // After the failed write the stored ZipPwd must not change, so the existing file can still
        // be decrypted with it.
        Assert.Equal(zipPwd, db.WebTicket.AsNoTracking().Single(t => t.Id == root.Id).ZipPwd);
    }

    [Fact]
    public async Task OpenTicketRefusesForeignKeyForeignSystemAndMissingSubject()
    {
        var client = ApiFixture.AddClient();
        int modulo = ApiFixture.AddModule(client, "Bancos", 1);
        var (_, session) = await api.SignedIn(3, client.ClienteId);

        var foreignKey = NewTicket(client, modulo);
        foreignKey["llave"] = ApiFixture.AddClient().Key;
        var foreignSystem = NewTicket(client, modulo);
        foreignSystem["sisid"] = ApiFixture.AddClient().SistemaId.ToString();
        var noSubject = NewTicket(client, modulo);
        noSubject.Remove("asunto");
        var noModule = NewTicket(client, modulo);
        noModule.Remove("moduloId");

        Assert.Equal(Errors.ERR_KEY_NOT_BELONGS_CLIENT_CODE, (await api.PostForm("/api/ticket/add", session, foreignKey)).Code);
        Assert.Equal(Errors.ERR_SYSTEM_NOT_BELONGS_CLIENT_CODE, (await api.PostForm("/api/ticket/add", session, foreignSystem)).Code);
        var missing = await api.PostForm("/api/ticket/add", session, noSubject);
        // A missing asunto gives HTTP 400 together with ERR_INCOMPLETE_DATA_CODE.
        Assert.Equal((HttpStatusCode.BadRequest, Errors.ERR_INCOMPLETE_DATA_CODE), (missing.Status, missing.Code));
        Assert.Equal(Errors.ERR_INCOMPLETE_DATA_CODE, (await api.PostForm("/api/ticket/add", session, noModule)).Code);

        var (stranger, _) = await api.SignedIn(3);
        var foreign = new Dictionary<string, string> { ["pin"] = ApiFixture.AddTicket(stranger).Pin, ["texto"] = "Respuesta ajena" };
        // A pin from another user's ticket counts as not found, and no reply row may be stored for
        // it.
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_CODE, (await api.PostForm("/api/ticket/add", session, foreign)).Code);
        using var db = new DataContext();
        Assert.False(db.WebTicket.Any(t => t.Texto == "Respuesta ajena"));
    }

    [Fact]
    public async Task TicketsAreListedByWhereTheCrmHasThem()
    {
        var (user, session) = await api.SignedIn(3);
        // With no cab a ticket is unassigned, with an open cab it is pending, and with a closed
        // cab it is closed.
        var unassigned = ApiFixture.AddTicket(user);
        var pending = ApiFixture.AddTicket(user);
        var pendingCab = ApiFixture.AddCab(pending);
        var reply = ApiFixture.AddReply(pendingCab, DateTime.Now.AddMinutes(5), "respuesta");
        // The later reply has estado 11, so the last reply shown must still be the one at +5
        // minutes.
        ApiFixture.AddReply(pendingCab, DateTime.Now.AddMinutes(9), "anulada", estado: 11);
        var closed = ApiFixture.AddTicket(user);
        ApiFixture.AddCab(closed, cerrado: true);

        Assert.Equal(new[] { unassigned.Id }, Ids(await api.Get("/api/ticket/unassigned", session)));
        Assert.Equal(new[] { closed.Id }, Ids(await api.Get("/api/ticket/closed", session)));
        var listed = (await api.Get("/api/ticket/pending", session)).Data.EnumerateArray().Single();
        Assert.Equal(pending.Id, listed.GetProperty("Id").GetInt64());
        Assert.Equal(("PDT", true, pendingCab.Numero_QSACRMTktCab, user.Email), (listed.GetProperty("Estado").GetString(), listed.GetProperty("Cerrable").GetBoolean(),
            listed.GetProperty("Numero_QSACRMTktCab").GetInt32(), listed.GetProperty("Email").GetString()));
        Assert.Equal(reply.FechaResp_QSACRMTktDet, listed.GetProperty("UltimaRespuesta").GetDateTime());

        Assert.Equal("No asignado", (await api.Get($"/api/ticket/{unassigned.Id}", session)).Data.GetProperty("Grupo").GetString());
        Assert.Equal("Cerrado", (await api.Get($"/api/ticket/{closed.Id}", session)).Data.GetProperty("Grupo").GetString());
    }

    [Fact]
    public async Task PendingTicketsAreFilteredAndOnlyPendingOrInProcessAreClosable()
    {
        var (user, session) = await api.SignedIn(3);
        var january = ApiFixture.AddTicket(user, sisId: 11, created: new DateTime(2026, 1, 10));
        var march = ApiFixture.AddTicket(user, sisId: 12, created: new DateTime(2026, 3, 10));
        // The cabs with estado 2 and 1 are expected to be closable, while the new "ESP" estado
        // below is not.
        var marchCab = ApiFixture.AddCab(march, estado: 2);
        ApiFixture.AddCab(january, estado: 1);
        var otherState = ApiFixture.AddTicket(user, created: new DateTime(2025, 6, 1));
        ApiFixture.AddCab(otherState, estado: ApiFixture.Save(new QSACRMTicketEstado { Estado_QSACRMTktEstado = "ESP" }).Regis_QSACRMTktEstado);

        var all = await api.Get("/api/ticket/pending", session);
        // Worked example: created dates 2026-03-10, 2026-01-10 and 2025-06-01 come back in that
        // order, so the pending list is newest first.
        Assert.Equal(new[] { march.Id, january.Id, otherState.Id }, Ids(all));
        Assert.Equal(new[] { true, true, false }, all.Data.EnumerateArray().Select(t => t.GetProperty("Cerrable").GetBoolean()));
        // With no replies at all, UltimaRespuesta falls back to the ticket's DtCreated.
        Assert.Equal(otherState.DtCreated, all.Data[2].GetProperty("UltimaRespuesta").GetDateTime());

        Assert.Equal(new[] { january.Id }, Ids(await api.Get($"/api/ticket/pending?pin={january.Pin}", session)));
        Assert.Equal(new[] { march.Id }, Ids(await api.Get($"/api/ticket/pending?numeroTicket={marchCab.Numero_QSACRMTktCab}", session)));
        // The ticket created at midnight on 2026-03-10 is included when fechaHasta is 2026-03-10,
        // so the upper bound is inclusive for that value.
        Assert.Equal(new[] { march.Id }, Ids(await api.Get("/api/ticket/pending?fechaDesde=2026-03-01&fechaHasta=2026-03-10", session)));
        Assert.Equal(new[] { january.Id }, Ids(await api.Get("/api/ticket/pending?sistema=11", session)));
    }

    [Fact]
    public async Task ClientAdminSeesTheTicketsOfItsClientsUsers()
    {
        var client = ApiFixture.AddClient();
        var (_, cla) = await api.SignedIn(2, client.ClienteId);
        var (colleague, colleagueSession) = await api.SignedIn(3, client.ClienteId);
        var (stranger, _) = await api.SignedIn(3);
        var colleagueTicket = ApiFixture.AddTicket(colleague);
        ApiFixture.AddCab(colleagueTicket);
        ApiFixture.AddCab(ApiFixture.AddTicket(stranger));

        // A client admin sees its colleague's pending ticket but not the one from another client.
        Assert.Equal(new[] { colleagueTicket.Id }, Ids(await api.Get("/api/ticket/pending", cla)));
        Assert.Equal(colleagueTicket.Id, (await api.Get($"/api/ticket/{colleagueTicket.Id}", cla)).Data.GetProperty("Id").GetInt64());
        // A different role-3 user of the same client gets not found, so plain users see only their
        // own tickets.
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_CODE, (await api.Get($"/api/ticket/{colleagueTicket.Id}", (await api.SignedIn(3, client.ClienteId)).Session)).Code);
        Assert.Single((await api.Get("/api/ticket/pending", colleagueSession)).Data.EnumerateArray());
    }

    [Fact]
    public async Task DetailShowsTheHistoryInDateOrderWithoutInternalReplies()
    {
        var (user, session) = await api.SignedIn(3);
        var start = DateTime.Now.AddHours(-3);
        var root = ApiFixture.AddTicket(user, created: start);
        var cab = ApiFixture.AddCab(root);
        ApiFixture.AddReply(cab, start.AddHours(1), "visible");
        ApiFixture.AddReply(cab, start.AddHours(1.5), "interna", interna: true);
        ApiFixture.AddReply(cab, start.AddHours(1.7), "anulada", estado: 11);
        // A child ticket created two hours later should appear in the root's history as a client
        // entry.
        ApiFixture.AddTicket(user, created: start.AddHours(2), parent: root);

        var detail = (await api.Get($"/api/ticket/{root.Id}", session)).Data;

        Assert.Equal(("Pendiente", "PDT", cab.Numero_QSACRMTktCab, true), (detail.GetProperty("Grupo").GetString(), detail.GetProperty("Estado").GetString(),
            detail.GetProperty("NumeroTicketCab").GetInt32(), detail.GetProperty("Cerrable").GetBoolean()));
        var history = detail.GetProperty("Historial").EnumerateArray().Select(h => (h.GetProperty("Tipo").GetString(), h.GetProperty("Nombre").GetString())).ToArray();
        string cliente = $"{user.Nombre} {user.Apellido}";
        // Worked example: the entries at +0h, +1h and +2h make up the history, while the internal
        // reply at +1.5h and the estado-11 reply at +1.7h are left out.
        Assert.Equal(new[] { ("Cliente", cliente), ("Soporte", "Soporte visible"), ("Cliente", cliente) }, history);

        var unknown = await api.Get("/api/ticket/999999", session);
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_MESSAGE, unknown.Data.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task CloseSetsTheCloseDateOnce()
    {
        var (user, session) = await api.SignedIn(3);
        var ticket = ApiFixture.AddTicket(user);
        var cab = ApiFixture.AddCab(ticket);

        // Closing another user's ticket is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await api.Get($"/api/ticket/close/{ticket.Id}", (await api.SignedIn(3)).Session)).Status);
        Assert.Equal(HttpStatusCode.OK, (await api.Get($"/api/ticket/close/{ticket.Id}", session)).Status);

        using (var db = new DataContext())
        {
            var closed = db.QSACRMTicketCab.Single(c => c.Regis_QSACRMTktCab == cab.Regis_QSACRMTktCab);
            Assert.True(closed.Cerrado);
            Assert.NotNull(closed.FechaCierre_QSACRMTktCab);
        }
        // A second close on the same ticket is refused with 400, and so is closing a ticket that
        // has no cab.
        Assert.Equal(HttpStatusCode.BadRequest, (await api.Get($"/api/ticket/close/{ticket.Id}", session)).Status);
        Assert.Equal(HttpStatusCode.BadRequest, (await api.Get($"/api/ticket/close/{ApiFixture.AddTicket(user).Id}", session)).Status);
    }

    [Fact]
    public async Task SurveyIsStored()
    {
        var (user, session) = await api.SignedIn(3);
        var ticket = ApiFixture.AddTicket(user);

        var reply = await api.Post($"/api/ticket/{ticket.Id}/survey", new { Canales = 5, Interaccion = 4, TiemposResolucion = 3, Satisfaccion = 2, Comentario = "Bien" }, session);

        Assert.Equal(0, reply.Code);
        using var db = new DataContext();
        var stored = db.Set<WebCalificacion>().Single(c => c.TicketId == ticket.Id);
        // The scores are stored as nullable bytes, so the expected tuple uses byte? to compare
        // equal.
        Assert.Equal(((byte?)5, (byte?)4, (byte?)3, (byte?)2, "Bien"), (stored.Canales, stored.Interaccion, stored.TiemposResolucion, stored.Satisfaccion, stored.Comentario));
    }

    [Fact]
    public async Task SurveyRefusesScoresOutOfRangeLongCommentAndUnknownTicket()
    {
        var (user, session) = await api.SignedIn(3);
        var ticket = ApiFixture.AddTicket(user);
        // Every score defaults to 1, a valid value, so each call below breaks only the one field
        // under test.
        async Task<int> Survey(long id, int canales = 1, int interaccion = 1, int tiempos = 1, int satisfaccion = 1, string comentario = null) =>
            (await api.Post($"/api/ticket/{id}/survey", new { Canales = canales, Interaccion = interaccion, TiemposResolucion = tiempos, Satisfaccion = satisfaccion, Comentario = comentario }, session)).Code;

        // Scores of 0 and 6 are refused, while 1 and 5 are accepted (5 in the earlier test),
        // giving a range of 1 to 5.
        Assert.Equal(Errors.ERR_SUR_INVALID_CHANNELS_CODE, await Survey(ticket.Id, canales: 0));
        Assert.Equal(Errors.ERR_SUR_INVALID_INTERACTION_CODE, await Survey(ticket.Id, interaccion: 6));
        Assert.Equal(Errors.ERR_SUR_INVALID_RESOLUTION_TIME_CODE, await Survey(ticket.Id, tiempos: 0));
        Assert.Equal(Errors.ERR_SUR_INVALID_SATISFACTION_CODE, await Survey(ticket.Id, satisfaccion: 6));
        // The test expects a comment of 256 characters to be refused.
        Assert.Equal(Errors.ERR_SUR_INVALID_COMMENT_CODE, await Survey(ticket.Id, comentario: new string('x', 256)));
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_CODE, await Survey(999999));
    }
}
