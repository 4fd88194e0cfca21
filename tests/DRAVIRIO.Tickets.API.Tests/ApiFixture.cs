/*
 * Test host and data builders shared by the API tests. The fixture prepares a temporary working
 * folder with the views and appsettings.json, makes it both the current folder and the app's
 * content root, then creates a client that carries the configured access token. Send turns each
 * response into a Reply that reads Data and the error code from the JSON body. The static builders
 * each save one entity through a fresh DataContext and return it with its generated keys, so tests
 * build clients, users, tickets and CRM rows straight in the database.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Helpers;
using DRAVIRIO.Tickets.API.Models.Data;
using Microsoft.AspNetCore.Mvc.Testing;

namespace DRAVIRIO.Tickets.API.Tests;

/// <summary>
/// Test classes marked with the api collection share one ApiFixture, and xUnit does not run them in
/// parallel with each other.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture> { }

public record Reply(HttpStatusCode Status, JsonElement Body)
{
    /// <summary>
    /// Throws when the body is not an object with a Data property, for example the default
    /// JsonElement left by a non-JSON body.
    /// </summary>
    public JsonElement Data => Body.GetProperty("Data");

    /// <summary>The error code of any response shape: Data holding the error, or Error beside it.</summary>
    public int Code => Data.ValueKind == JsonValueKind.Object && Data.TryGetProperty("Code", out var code)
        ? code.GetInt32()
        : Body.GetProperty("Error").GetProperty("Code").GetInt32();
}

/// <summary>
/// Keys and values of the rows AddClient saves: the client's CUIT, the key's text and the ids of
/// the linked rows.
/// </summary>
public record ClientData(int ClienteId, string Cuit, string Key, int KeyId, int RegisQSACRMCli, int SistemaId, int ClienteSistemaId);

/// <summary>
/// The real Program over in-memory HTTP, started once per test run in a fresh working folder: its
/// own SQLite file built from the stubs' schema.sql, the email views and the attachments folder.
/// The client's host is the seed's DEVURL, so the app takes it for development.
/// </summary>
public class ApiFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Plain password of every user AddUser creates; Login uses it by default.
    /// </summary>
    public const string Password = "secreta123";
    /// <summary>
    /// Shared by all builders through Unique, so CUITs, PINs, emails and numbers differ across
    /// every test in a run.
    /// </summary>
    private static int counter;

    public string WorkDir { get; } = Path.Combine(Path.GetTempPath(), "tickets-tests-" + Guid.NewGuid().ToString("N"));
    public HttpClient Client { get; }

    public ApiFixture()
    {
        // The folders must exist before the app starts; attachments and static files are stored
        // under wwwroot.
        Directory.CreateDirectory(Path.Combine(WorkDir, "wwwroot", "adjuntos"));
        Directory.CreateDirectory(Path.Combine(WorkDir, "views"));
        foreach (var view in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "views")))
            File.Copy(view, Path.Combine(WorkDir, "views", Path.GetFileName(view)));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), Path.Combine(WorkDir, "appsettings.json"));
        // Relative paths inside the app and the host's content root both resolve to the work
        // folder. Both settings must be in place before the first client is created.
        Directory.SetCurrentDirectory(WorkDir);
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_DRAVIRIO_TICKETS_API", WorkDir);
        // Creating this first client is what starts the app.
        Client = ClientFor("127.0.0.1:5000");
    }

    public HttpClient ClientFor(string host, string token = null)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("http://" + host) });
        // ConfigurationManager.AppSetting is set only once the app is built, which the
        // constructor's first CreateClient has done before the default token is read here.
        client.DefaultRequestHeaders.Add("Authorization", token ?? ConfigurationManager.AppSetting["AccessToken"]);
        return client;
    }

    /// <summary>
    /// Interlocked makes the increment atomic, so builders running at the same time never get the
    /// same number.
    /// </summary>
    public static int Unique() => Interlocked.Increment(ref counter);

    public async Task<Reply> Send(HttpMethod method, string path, string session = null, HttpContent content = null, HttpClient client = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        if (session != null) request.Headers.Add("SessionId", session);
        var response = await (client ?? Client).SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // Only bodies that start with { or [ are parsed. Any other body, such as plain text,
        // leaves Body as the default JsonElement.
        return new Reply(response.StatusCode, text.StartsWith('{') || text.StartsWith('[') ? JsonDocument.Parse(text).RootElement : default);
    }

    public Task<Reply> Get(string path, string session = null) => Send(HttpMethod.Get, path, session);
    public Task<Reply> Post(string path, object body, string session = null) => Send(HttpMethod.Post, path, session, JsonContent.Create(body));
    public Task<Reply> Put(string path, object body, string session = null) => Send(HttpMethod.Put, path, session, JsonContent.Create(body));
    public Task<Reply> Delete(string path, string session = null) => Send(HttpMethod.Delete, path, session);

    public Task<Reply> PostForm(string path, string session, Dictionary<string, string> fields, params (string Name, byte[] Bytes)[] files)
    {
        var form = new MultipartFormDataContent();
        foreach (var field in fields) form.Add(new StringContent(field.Value), field.Key);
        // Every file is sent under the field name files, with its own file name.
        foreach (var file in files) form.Add(new ByteArrayContent(file.Bytes), "files", file.Name);
        return Send(HttpMethod.Post, path, session, form);
    }

    /// <summary>
    /// Each call disposes its own DataContext, so the entity comes back detached but with the keys
    /// SaveChanges generated.
    /// </summary>
    public static T Save<T>(T entity) where T : class
    {
        using var db = new DataContext();
        db.Add(entity);
        db.SaveChanges();
        return entity;
    }

    /// <summary>A client with its CRM record, an active licence key and one system linked to it.</summary>
    public static ClientData AddClient()
    {
        // Example: n = 7 gives the CUIT 30000000079, the code C7 and the key KEY-7.
        int n = Unique();
        var cliente = Save(new Cliente { CuitCli = $"30{n:D8}9", RazonSocialCli = $"Cliente {n} S.A.", CodigoCli = $"C{n}", RazonSocialBusCli = $"CLIENTE{n}" });
        var crm = Save(new QSACRMCliente { RegisCli = cliente.RegisCli, CantConsultasQSACRMCli = 7 });
        var llave = Save(new QSACRMClienteLlave { NroLlaveQSACRMCliLlav = $"KEY-{n}", RegisQSACRMCli = crm.RegisQSACRMCli, ActivaQSACRMCliLlav = true });
        var sistema = Save(new QSACRMSistema { Descripcion = $"Sistema {n}", Sistema_QSACRMSis = 1 });
        // Links the new system, active, to the new key and CRM record.
        var clienteSistema = Save(new QSACRMClienteSistema { RegisQSACRMSis = sistema.Id, RegisQSACRMCliLlav = llave.RegisQSACRMCliLlav, RegisQSACRMCli = crm.RegisQSACRMCli, ActivoQSACRMCliSis = true });
        return new ClientData(cliente.RegisCli, cliente.CuitCli, llave.NroLlaveQSACRMCliLlav, llave.RegisQSACRMCliLlav, crm.RegisQSACRMCli, sistema.Id, clienteSistema.RegisQSACRMCliSis);
    }

    public static int AddModule(ClientData client, string descripcion, byte sistema, bool activo = true)
    {
        // Returns the id of the link row, not the module's id; sistema is the module's system
        // number.
        var modulo = Save(new QSACRMModulo { DescripcionQSACRMMod = descripcion, SistemaQSACRMMod = sistema });
        return Save(new QSACRMClienteModulo { RegisQSACRMCli = client.RegisQSACRMCli, RegisQSACRMCliLlav = client.KeyId, RegisQSACRMMod = modulo.RegisQSACRMMod, ActivoQSACRMCliMod = activo }).RegisQSACRMCliMod;
    }

    public static WebUsuario AddUser(long? clienteId, long roleId, bool verified = true, string nombre = null)
    {
        int n = Unique();
        // VerifTime is null for an unverified user. The password is stored through
        // SessionHelper.PasswordHash so Login succeeds with Password.
        return Save(new WebUsuario
        {
            Nombre = nombre ?? $"Nombre{n}", Apellido = $"Apellido{n}", Email = $"user{n}@example.com", ClienteId = clienteId, RoleId = roleId,
            Password = SessionHelper.PasswordHash(Password), VerifCode = "1234", VerifTime = verified ? DateTime.Now : null
        });
    }

    /// <summary>
    /// Without a parent, a new PIN is made, such as T000042 when Unique returns 42. A follow-up
    /// shares its parent's PIN and points to it through ParentId.
    /// </summary>
    public static WebTicket AddTicket(WebUsuario user, long sisId = 1, DateTime? created = null, WebTicket parent = null) =>
        Save(new WebTicket
        {
            UsuarioId = user.Id, Pin = parent?.Pin ?? $"T{Unique():D6}", SisId = sisId, Asunto = "Asunto", Texto = "Texto",
            DtCreated = created ?? DateTime.Now, ParentId = parent?.Id
        });

    /// <summary>The CRM's header for a web ticket; state 1 is PDT and 2 is PRC in the seed.</summary>
    public static QSACRMTicketCab AddCab(WebTicket ticket, int estado = 1, DateTime? inicio = null, bool cerrado = false) =>
        Save(new QSACRMTicketCab
        {
            PIN_WT = ticket.Pin, Numero_QSACRMTktCab = Unique(), Regis_QSACRMTktEstado = estado, FechaInicio_QSACRMTktCab = inicio ?? DateTime.Now,
            FechaCierre_QSACRMTktCab = cerrado ? DateTime.Now : null, Cerrado = cerrado
        });

    /// <summary>
    /// Each reply gets its own task row, internal or not, and its own support user named after the
    /// text, so the name shown in the history is predictable.
    /// </summary>
    public static QSACRMTicketDet AddReply(QSACRMTicketCab cab, DateTime fecha, string texto, bool interna = false, int estado = 1) =>
        Save(new QSACRMTicketDet
        {
            Regis_QSACRMTktCab = cab.Regis_QSACRMTktCab, FechaResp_QSACRMTktDet = fecha, RespWebHTML_QSACRMTktDet = texto, Regis_QSACRMTktEstado = estado,
            Regis_QSACRMTktTar = Save(new QSACRMTicketTarea { SenInterno_QSACRMTktTar = interna }).Regis_QSACRMTktTar,
            RegisAtendio_Usu = Save(new Usuario { MailNombre_Usu = "Soporte " + texto }).Regis_Usu
        });

    public async Task<string> Login(string email, string password = Password)
    {
        var reply = await Post("/api/session/login", new { Email = email, Password = password });
        // Throws when the reply has no Data or no SessionId, so a failed login fails the calling
        // test at this point.
        return reply.Data.GetProperty("SessionId").GetString();
    }

    /// <summary>A verified user of the given role (1 ADM, 2 CLA, 3 USR) and its session.</summary>
    public async Task<(WebUsuario User, string Session)> SignedIn(long roleId, int? clienteId = null)
    {
        // A new client is created when none is given.
        var user = AddUser(clienteId ?? AddClient().ClienteId, roleId);
        return (user, await Login(user.Email));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // A folder that cannot be deleted is left behind; the IOException is ignored.
        try { Directory.Delete(WorkDir, true); } catch (IOException) { }
    }
}
