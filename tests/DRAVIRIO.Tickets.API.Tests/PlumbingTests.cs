/*
 * Checks the request pipeline and a few features over HTTP: the access token and session checks,
 * the actions open without a session, news and parameter management by role, the test email sent
 * for the request's host, and an uploaded image served back as a static file.
 */
using System.Net;
using System.Net.Http.Json;
using DRAVIRIO.Tickets.API.Data;

namespace DRAVIRIO.Tickets.API.Tests;

[Collection("api")]
public class PlumbingTests(ApiFixture api)
{
    [Fact]
    public async Task ServerAnswers()
    {
        Assert.Equal("Server run....", await api.Client.GetStringAsync("/api/"));
    }

    [Fact]
    public async Task WrongTokenAndMissingSessionAreRefused()
    {
        var (_, session) = await api.SignedIn(3);
        // A valid session with a wrong Authorization token is refused, then a request with no
        // session, then one with an unknown session id, before the valid pair passes.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Send(HttpMethod.Get, "/api/novedad/vigentes", session, client: api.ClientFor("127.0.0.1:5000", "wrong"))).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Get("/api/novedad/vigentes")).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Get("/api/novedad/vigentes", Guid.NewGuid().ToString())).Status);
        Assert.Equal(HttpStatusCode.OK, (await api.Get("/api/novedad/vigentes", session)).Status);
    }

    [Fact]
    public async Task ListedActionsPassWithoutSession()
    {
        // Each call may fail for its data, but must not be refused as unauthorized.
        var noSession = new (HttpMethod Method, string Path, HttpContent Content)[]
        {
            (HttpMethod.Post, "/api/session/login", JsonContent.Create(new { Email = "nadie@example.com", Password = "x" })),
            (HttpMethod.Post, "/api/session/logout", null),
            (HttpMethod.Post, "/api/user/register", JsonContent.Create(new { Clave = "a", ConfirmacionClave = "b" })),
            (HttpMethod.Post, "/api/user/verify", JsonContent.Create(new { Id = 0, Codigo = "0" })),
            (HttpMethod.Post, "/api/user/start-reset-pwd", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "nadie@example.com" })),
            (HttpMethod.Post, "/api/user/reset-pwd", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "nadie@example.com" })),
            (HttpMethod.Get, "/api/client/systems/phones", null),
            (HttpMethod.Get, "/api/client/00000000000", null),
        };
        foreach (var call in noSession)
            Assert.NotEqual(HttpStatusCode.Unauthorized, (await api.Send(call.Method, call.Path, content: call.Content)).Status);
    }

    [Fact]
    public async Task NewsAreManagedByAdminsAndShownToUsers()
    {
        var (_, adm) = await api.SignedIn(1);
        var (_, usr) = await api.SignedIn(3);
        string titulo = "Novedad " + ApiFixture.Unique();

        // A Code of 0 means no error in either response shape.
        Assert.Equal(0, (await api.Post("/api/novedad", new { Titulo = titulo, Texto = "texto", Vencimiento = DateTime.Now.AddDays(3) }, adm)).Code);
        // The id is found by the unique title, because only the code of the POST answer is
        // checked.
        long id = (await api.Get("/api/novedad", adm)).Data.EnumerateArray().Single(n => n.GetProperty("Titulo").GetString() == titulo).GetProperty("Id").GetInt64();
        Assert.Equal(0, (await api.Put($"/api/novedad/{id}", new { Titulo = titulo + " bis", Texto = "otro", Vencimiento = DateTime.Now.AddDays(3) }, adm)).Code);

        var vigente = (await api.Get("/api/novedad/vigentes", usr)).Data.EnumerateArray().Single(n => n.GetProperty("Id").GetInt64() == id);
        Assert.Equal(titulo + " bis", vigente.GetProperty("Titulo").GetString());
        // A news item this user has not read yet comes back with Nuevo set to true.
        Assert.True(vigente.GetProperty("Nuevo").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, (await api.Post($"/api/novedad/read/{id}", new { }, usr)).Status);
        using (var db = new DataContext()) Assert.True(db.WebNovedad.Single(n => n.Id == id).Leida);

        Assert.True((await api.Delete($"/api/novedad/{id}", adm)).Data.GetBoolean());
        // Deleting the same id a second time answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await api.Delete($"/api/novedad/{id}", adm)).Status);
    }

    [Fact]
    public async Task NewsRulesRefuseUsersAndMissingFields()
    {
        var (_, adm) = await api.SignedIn(1);
        var (_, usr) = await api.SignedIn(3);
        // A role 3 user is refused both creating and listing news. A missing Titulo and an unknown
        // id each answer with their own code.
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Post("/api/novedad", new { Titulo = "t", Texto = "t", Vencimiento = DateTime.Now }, usr)).Code);
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Get("/api/novedad", usr)).Code);
        Assert.Equal(Errors.ERR_DATA_INVALID_CODE, (await api.Post("/api/novedad", new { Texto = "t", Vencimiento = DateTime.Now }, adm)).Code);
        Assert.Equal(Errors.ERR_DATA_NOTFOUND_CODE, (await api.Put("/api/novedad/999999", new { Titulo = "t", Texto = "t", Vencimiento = DateTime.Now }, adm)).Code);
    }

    [Fact]
    public async Task ParametersAreListedAndUpdated()
    {
        var (_, adm) = await api.SignedIn(1);
        // The QAURL parameter is found by its code rather than by an assumed id.
        var qaUrl = (await api.Get("/api/parametro", adm)).Data.EnumerateArray().Single(p => p.GetProperty("Codigo").GetString() == Constants.PARAMETER_QAURL);
        int id = qaUrl.GetProperty("Id").GetInt32();

        Assert.Equal(0, (await api.Put($"/api/parametro/{id}", new { Valor = "https://qa2.example.com" }, adm)).Code);
        Assert.Contains((await api.Get("/api/parametro", adm)).Data.EnumerateArray(), p => p.GetProperty("Valor").GetString() == "https://qa2.example.com");
        // An empty Valor is refused with the invalid-data code.
        Assert.Equal(Errors.ERR_DATA_INVALID_CODE, (await api.Put($"/api/parametro/{id}", new { Valor = "" }, adm)).Code);
        Assert.Equal(Errors.ERR_DATA_NOTFOUND_CODE, (await api.Put("/api/parametro/999999", new { Valor = "x" }, adm)).Code);
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Get("/api/parametro", (await api.SignedIn(3)).Session)).Code);
    }

    [Fact]
    public async Task TestEmailGoesToTheEnvironmentOfTheRequestHost()
    {
        var (_, adm) = await api.SignedIn(1);
        Assert.Equal(0, (await api.Post("/api/parametro/sendtestemail", new { }, adm)).Code);

        var otherHost = api.ClientFor("otro.example:8080");
        // A host that matches no environment answers ERR_ENVIRONMENT_NOT_FOUND, with the message
        // inside Data.
        var unknownHost = await api.Send(HttpMethod.Post, "/api/parametro/sendtestemail", adm, client: otherHost);
        Assert.Equal(Errors.ERR_ENVIRONMENT_NOT_FOUND_CODE, unknownHost.Code);
        Assert.Equal(Errors.ERR_ENVIRONMENT_NOT_FOUND_MESSAGE, unknownHost.Data.GetProperty("Message").GetString());

        // Forty pairs of calls, from the known host and from the unknown one, run at the same
        // time. SelectMany puts each pair's known-host call at an even position, and every one of
        // those must succeed while the failing calls run alongside.
        var concurrent = await Task.WhenAll(Enumerable.Range(0, 40).SelectMany(_ => new[]
            { api.Post("/api/parametro/sendtestemail", new { }, adm), api.Send(HttpMethod.Post, "/api/parametro/sendtestemail", adm, client: otherHost) }));
        Assert.All(concurrent.Where((_, i) => i % 2 == 0), reply => Assert.Equal(0, reply.Code));

        var (_, usr) = await api.SignedIn(3);
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Post("/api/parametro/sendtestemail", new { }, usr)).Code);
    }

    [Fact]
    public async Task UploadedImageIsServedAtTheAnsweredUrl()
    {
        var (_, usr) = await api.SignedIn(3);
        byte[] image = [1, 2, 3, 4, 5];
        // Only the png is kept: the html part yields no URL and leaves no html file under
        // wwwroot/images.
        var form = new MultipartFormDataContent { { new ByteArrayContent(image), "images", "logo.png" }, { new StringContent("<b>x</b>"), "images", "pagina.html" } };

        var urls = (await api.Send(HttpMethod.Post, "/api/image/upload", usr, form)).Data;
        string url = Assert.Single(urls.EnumerateArray()).GetString();
        Assert.Empty(Directory.GetFiles(Path.Combine(api.WorkDir, "wwwroot", "images"), "*.html"));

        // The URL starts with the configured urlbase. Its path, fetched from the app's static
        // files, must return the same bytes that were uploaded.
        Assert.StartsWith(ConfigurationManager.AppSetting["urlbase"] + "images/", url);
        Assert.Equal(image, await api.Client.GetByteArrayAsync(new Uri(url).AbsolutePath));
    }
}
