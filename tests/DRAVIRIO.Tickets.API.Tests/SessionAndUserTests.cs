/*
 * Integration tests that drive the session and user endpoints over HTTP through the shared
 * ApiFixture and then check both the replies and the rows left in the database. Each test seeds
 * its own client and users so that results do not depend on other tests. Logins, registration,
 * verification and password resets are checked end to end. The stored verification code is read
 * straight from the database in place of the email. The user admin endpoints are checked for
 * paging, filters, per-client scoping, role limits and the profile rules.
 */
using System.Net;
using DRAVIRIO.Tickets.API.Data;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Tests;

/// <summary>
/// xUnit runs every class in the "api" collection against one shared ApiFixture instance, and these
/// classes do not run in parallel with each other.
/// </summary>
[Collection("api")]
public class SessionAndUserTests(ApiFixture api)
{
    /// <summary>
    /// ToDictionary throws if the same key is passed twice, so each form field name may appear only
    /// once.
    /// </summary>
    private static Dictionary<string, string> Form(params (string Key, string Value)[] fields) => fields.ToDictionary(f => f.Key, f => f.Value);

    /// <summary>
    /// The reset endpoints read form fields rather than a JSON body, so these calls go through
    /// FormUrlEncodedContent.
    /// </summary>
    private Task<Reply> PostForm(string path, params (string Key, string Value)[] fields) =>
        api.Send(HttpMethod.Post, path, content: new FormUrlEncodedContent(Form(fields)));

    /// <summary>
    /// A new DataContext on each call reads the committed row as the API left it, with no values
    /// cached from earlier reads; Single throws if the email matches no row or more than one.
    /// </summary>
    private static WebUsuario Stored(string email)
    {
        using var db = new DataContext();
        return db.WebUsuarios.Single(u => u.Email == email);
    }

    [Fact]
    public async Task LoginGivesASessionThatOtherCallsAccept()
    {
        // AddClient gives a fresh client and AddUser a verified role-3 user with the fixture's
        // shared password, so the login reply can be compared with known values.
        var client = ApiFixture.AddClient();
        var user = ApiFixture.AddUser(client.ClienteId, 3);

        var login = await api.Post("/api/session/login", new { Email = user.Email, Password = ApiFixture.Password });

        Assert.Equal(0, login.Code);
        // The test expects the Keys array to hold exactly the one key of the new client.
        Assert.Equal(new[] { client.Key }, login.Data.GetProperty("Keys").EnumerateArray().Select(k => k.GetString()));
        Assert.Equal(client.Cuit, login.Data.GetProperty("CuitCliente").GetString());
        Assert.Equal("Ilimitado", login.Data.GetProperty("Servicio").GetString());
        Assert.Equal("7", login.Data.GetProperty("AbonoInfo").GetProperty("Consultas").GetString());
        // The SessionId from the login reply is sent as the session of a later call, which must be
        // accepted with 200.
        Assert.Equal(HttpStatusCode.OK, (await api.Get("/api/ticket/unassigned", login.Data.GetProperty("SessionId").GetString())).Status);
    }

    [Fact]
    public async Task LoginTellsTheServiceAndSubscriptionOfTheClient()
    {
        var client = ApiFixture.AddClient();
        // Linking the client to a calificacion whose abono has LimitadoQSACRMAbonos set should
        // flip Servicio from the default "Ilimitado" to "Limitado".
        var calificacion = ApiFixture.Save(new ClienteCalificacion { DescriCliCali = "Abono Básico" });
        ApiFixture.Save(new QSACRMAbono { RegisCliCali = calificacion.RegisCliCali, LimitadoQSACRMAbonos = true });
        // The block scope disposes the context once the change is saved, before the login request
        // is made.
        using (var db = new DataContext())
        {
            db.Cliente.Single(c => c.RegisCli == client.ClienteId).RegisCliCali = calificacion.RegisCliCali;
            db.SaveChanges();
        }

        var login = await api.Post("/api/session/login", new { Email = ApiFixture.AddUser(client.ClienteId, 3).Email, Password = ApiFixture.Password });

        Assert.Equal("Limitado", login.Data.GetProperty("Servicio").GetString());
        Assert.Equal("Abono Básico", login.Data.GetProperty("AbonoInfo").GetProperty("Abono").GetString());
    }

    [Fact]
    public async Task LoginRefusesWrongPasswordAndUnverifiedUser()
    {
        var client = ApiFixture.AddClient().ClienteId;
        // A wrong password and an unverified account must give two different error codes.
        Assert.Equal(Errors.ERR_SES_INVALID_LOGIN_CODE, (await api.Post("/api/session/login", new { Email = ApiFixture.AddUser(client, 3).Email, Password = "otra-clave" })).Code);
        Assert.Equal(Errors.ERR_SES_INVALID_LOGIN_VERIF_CODE, (await api.Post("/api/session/login", new { Email = ApiFixture.AddUser(client, 3, verified: false).Email, Password = ApiFixture.Password })).Code);
    }

    [Fact]
    public async Task LogoutEndsTheSession()
    {
        var (_, session) = await api.SignedIn(3);

        // The second logout on the same session must fail, which shows that the first one removed
        // the session rather than only marking the reply.
        Assert.Equal(0, (await api.Send(HttpMethod.Post, "/api/session/logout", session)).Code);

        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Get("/api/ticket/unassigned", session)).Status);
        Assert.Equal(Errors.ERR_SES_INVALID_LOGOUT_CODE, (await api.Send(HttpMethod.Post, "/api/session/logout", session)).Code);
    }

    [Fact]
    public async Task RegisterThenVerifyWithTheEmailedCode()
    {
        var client = ApiFixture.AddClient();
        string email = $"nuevo{ApiFixture.Unique()}@example.com";

        // The CUIT is sent with a hyphen after its first two digits, so registration is expected
        // to match it to the client stored without one (checked on the last line).
        var register = await api.Post("/api/user/register", new { Nombre = "Ana", Apellido = "Paz", Cuit = client.Cuit.Insert(2, "-"), Email = email, Clave = ApiFixture.Password, ConfirmacionClave = ApiFixture.Password });
        // The register reply's Data is read as a tuple, so the new user id comes from Item1.
        long id = register.Data.GetProperty("Item1").GetInt64();
        // A just-registered user stays unverified until the code is confirmed, so login must fail
        // with the verification error.
        Assert.Equal(Errors.ERR_SES_INVALID_LOGIN_VERIF_CODE, (await api.Post("/api/session/login", new { Email = email, Password = ApiFixture.Password })).Code);

        Assert.Equal(Errors.ERR_VERIFY_REGIS_CODE, (await api.Post("/api/user/verify", new { Id = id, Codigo = "wrong" })).Code);
        // The real code is read from the stored user in place of the email.
        Assert.Equal(0, (await api.Post("/api/user/verify", new { Id = id, Codigo = Stored(email).VerifCode })).Code);

        Assert.Equal(0, (await api.Post("/api/session/login", new { Email = email, Password = ApiFixture.Password })).Code);
        Assert.Equal(client.ClienteId, Stored(email).ClienteId);
    }

    [Fact]
    public async Task RegisterRefusesBadPasswordsUnknownCuitTakenEmailAndClientWithAdmin()
    {
        var client = ApiFixture.AddClient();
        var taken = ApiFixture.AddUser(client.ClienteId, 3);
        object Body(string cuit, string email, string clave = ApiFixture.Password, string confirmacion = ApiFixture.Password) =>
            new { Nombre = "N", Apellido = "A", Cuit = cuit, Email = email, Clave = clave, ConfirmacionClave = confirmacion };
        string Fresh() => $"libre{ApiFixture.Unique()}@example.com";

        Assert.Equal(Errors.ERR_REG_INVALID_PASS_CODE, (await api.Post("/api/user/register", Body(client.Cuit, Fresh(), confirmacion: "distinta123"))).Code);
        Assert.Equal(Errors.ERR_REG_INVALID_PASS_CODE, (await api.Post("/api/user/register", Body(client.Cuit, Fresh(), "corta", "corta"))).Code);
        // The test expects this CUIT to match no seeded client.
        Assert.Equal(Errors.ERR_CUIT_NOT_FOUND_CODE, (await api.Post("/api/user/register", Body("20999999990", Fresh()))).Code);
        Assert.Equal(Errors.ERR_USER_REGISTRED_CODE, (await api.Post("/api/user/register", Body(client.Cuit, taken.Email))).Code);

        // Adding a role-2 user to the client should block any further self-registration for that
        // client.
        ApiFixture.AddUser(client.ClienteId, 2);
        Assert.Equal(Errors.ERR_REG_EXIST_CLA_ADMIN, (await api.Post("/api/user/register", Body(client.Cuit, Fresh()))).Code);
    }

    [Fact]
    public async Task PasswordResetWithTheEmailedCode()
    {
        var user = ApiFixture.AddUser(ApiFixture.AddClient().ClienteId, 3);
        const string nueva = "nueva-clave-1";

        // An email that no user has gives ERR_REG_INVALID_EMAIL.
        Assert.Equal(Errors.ERR_REG_INVALID_EMAIL, (await PostForm("/api/user/start-reset-pwd", ("email", "nadie@example.com"))).Code);
        Assert.Equal(0, (await PostForm("/api/user/start-reset-pwd", ("email", user.Email))).Code);
        string code = Stored(user.Email).VerifCode;
        // Starting a reset must store a new VerifCode that differs from the one the user was
        // created with.
        Assert.NotEqual(user.VerifCode, code);

        // Checks run in this order: a wrong code gives ERR_VERIFY_REGIS_CODE, then the right code
        // with mismatched passwords gives ERR_REG_INVALID_PASS_CODE, and only the full match
        // succeeds.
        Assert.Equal(Errors.ERR_VERIFY_REGIS_CODE, (await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", "0"), ("newPassword", nueva), ("repeatedNewPassword", nueva))).Code);
        Assert.Equal(Errors.ERR_REG_INVALID_PASS_CODE, (await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", code), ("newPassword", nueva), ("repeatedNewPassword", "otra"))).Code);
        Assert.Equal(0, (await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", code), ("newPassword", nueva), ("repeatedNewPassword", nueva))).Code);

        Assert.Equal(0, (await api.Post("/api/session/login", new { Email = user.Email, Password = nueva })).Code);
        // Once it has been used, the same code must not reset the password again.
        Assert.Equal(Errors.ERR_VERIFY_REGIS_CODE, (await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", code), ("newPassword", "otra-clave-1"), ("repeatedNewPassword", "otra-clave-1"))).Code);

        await PostForm("/api/user/start-reset-pwd", ("email", user.Email));
        code = Stored(user.Email).VerifCode;
        // After five wrong codes, the test expects the correct code from the latest reset to be
        // refused as well.
        for (int i = 0; i < 5; i++) await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", "0"), ("newPassword", nueva), ("repeatedNewPassword", nueva));
        Assert.Equal(Errors.ERR_VERIFY_REGIS_CODE, (await PostForm("/api/user/reset-pwd", ("email", user.Email), ("code", code), ("newPassword", nueva), ("repeatedNewPassword", nueva))).Code);
    }

    [Fact]
    public async Task AdminListsUsersByPageAndFilters()
    {
        var client = ApiFixture.AddClient();
        var (_, adm) = await api.SignedIn(1);
        string nombre = "Lista" + ApiFixture.Unique();
        // The nombre is unique, so the name filter below can match only these 10 users; with the
        // role-2 user the client has 11.
        for (int i = 0; i < 10; i++) ApiFixture.AddUser(client.ClienteId, 3, nombre: nombre);
        ApiFixture.AddUser(client.ClienteId, 2);

        // Worked example: 11 matching users, Pages 2, and one item on page 2 means the test
        // expects 10 items per page (10 + 1).
        var page2 = await api.Get($"/api/user?page=2&cuit={client.Cuit}", adm);
        Assert.Equal(2, page2.Body.GetProperty("Page").GetInt32());
        Assert.Equal(11, page2.Body.GetProperty("Total").GetInt32());
        Assert.Equal(2, page2.Body.GetProperty("Pages").GetInt32());
        Assert.Single(page2.Body.GetProperty("Items").EnumerateArray());

        // role_id narrows the 11 users of this client to the single role-2 user.
        Assert.Equal(1, (await api.Get($"/api/user?role_id=2&cuit={client.Cuit}", adm)).Body.GetProperty("Total").GetInt32());
        var byName = await api.Get($"/api/user?name={nombre}", adm);
        Assert.Equal(10, byName.Body.GetProperty("Total").GetInt32());
        Assert.All(byName.Body.GetProperty("Items").EnumerateArray(), u => Assert.Equal(client.Cuit, u.GetProperty("Empresa").GetProperty("Cuit").GetString()));
    }

    [Fact]
    public async Task ClientAdminSeesOnlyItsClientsUsers()
    {
        var client = ApiFixture.AddClient();
        var (claUser, cla) = await api.SignedIn(2, client.ClienteId);
        var colleague = ApiFixture.AddUser(client.ClienteId, 3);
        var stranger = ApiFixture.AddUser(ApiFixture.AddClient().ClienteId, 3);

        var list = await api.Get("/api/user", cla);
        // Order() sorts the returned ids, so the assertion does not depend on the order of the
        // list; the client admin must see itself and its colleague but not the stranger.
        Assert.Equal(new[] { claUser.Id, colleague.Id }, list.Body.GetProperty("Items").EnumerateArray().Select(u => u.GetProperty("Id").GetInt64()).Order());
        Assert.Equal("USR", (await api.Get($"/api/user/{colleague.Id}", cla)).Data.GetProperty("Role").GetProperty("Codigo").GetString());
        // A user of another client gives the not-found message, not a privilege error.
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_MESSAGE, (await api.Get($"/api/user/{stranger.Id}", cla)).Data.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task ClientAdminChangesOnlyItsClientsUsersAndGivesNoGlobalAdminRole()
    {
        var client = ApiFixture.AddClient();
        var (_, cla) = await api.SignedIn(2, client.ClienteId);
        var colleague = ApiFixture.AddUser(client.ClienteId, 3);
        var stranger = ApiFixture.AddUser(ApiFixture.AddClient().ClienteId, 3);
        string email = $"global{ApiFixture.Unique()}@example.com";

        // Updating or deleting another client's user must look like a missing user (404) and must
        // leave the stored row unchanged.
        Assert.Equal(HttpStatusCode.NotFound, (await api.Put($"/api/user/{stranger.Id}", new { Nombre = "Ajeno" }, cla)).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await api.Delete($"/api/user/{stranger.Id}", cla)).Status);
        Assert.Equal(stranger.Nombre, Stored(stranger.Email).Nombre);

        // The update reports 1, yet the stored RoleId and ClienteId below stay as they were, so a
        // client admin's RoleId and Cuit changes are ignored.
        Assert.Equal(1, (await api.Put($"/api/user/{colleague.Id}", new { RoleId = 1, Cuit = ApiFixture.AddClient().Cuit }, cla)).Data.GetInt32());
        Assert.Equal((3L, (long?)client.ClienteId), (Stored(colleague.Email).RoleId, Stored(colleague.Email).ClienteId));
        // Creating a user with RoleId 1 from a client-admin session is refused, and no row with
        // that email may be stored.
        Assert.Equal(Errors.ERR_DATA_INVALID_CODE, (await api.Post("/api/user", new { Nombre = "N", Apellido = "A", Cuit = client.Cuit, Email = email, Clave = ApiFixture.Password, RoleId = 1 }, cla)).Code);
        using var db = new DataContext();
        Assert.False(db.WebUsuarios.Any(u => u.Email == email));
    }

    [Fact]
    public async Task GetUserByIdRules()
    {
        var (_, adm) = await api.SignedIn(1);
        var (usr, usrSession) = await api.SignedIn(3);

        var found = await api.Get($"/api/user/{usr.Id}", adm);
        Assert.Equal(usr.Email, found.Data.GetProperty("Email").GetString());
        Assert.Equal(usr.ClienteId, found.Data.GetProperty("Empresa").GetProperty("Id").GetInt64());
        // The test expects id 999999 to be unused.
        Assert.Equal(Errors.ERR_CMN_NOT_FOUND_CODE, (await api.Get("/api/user/999999", adm)).Code);
        // A role-3 session may not read users by id.
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Get($"/api/user/{usr.Id}", usrSession)).Code);
    }

    [Fact]
    public async Task AdminAddsUpdatesAndDeletesUsers()
    {
        var client = ApiFixture.AddClient();
        var (_, adm) = await api.SignedIn(1);
        string email = $"alta{ApiFixture.Unique()}@example.com";

        Assert.Equal(0, (await api.Post("/api/user", new { Nombre = "Alta", Apellido = "Nueva", Cuit = client.Cuit, Email = email, Clave = ApiFixture.Password, RoleId = 2 }, adm)).Code);
        long id = Stored(email).Id;
        // A second role-2 user for the same client is refused with ERR_REG_EXIST_ADMIN.
        Assert.Equal(Errors.ERR_REG_EXIST_ADMIN, (await api.Post("/api/user", new { Nombre = "Otro", Apellido = "Admin", Cuit = client.Cuit, Email = "x" + email, Clave = ApiFixture.Password, RoleId = 2 }, adm)).Code);
        // A body with no Nombre or Apellido is refused as invalid data.
        Assert.Equal(Errors.ERR_DATA_INVALID_CODE, (await api.Post("/api/user", new { Cuit = client.Cuit, Email = "y" + email, Clave = ApiFixture.Password, RoleId = 3 }, adm)).Code);

        Assert.Equal(1, (await api.Put($"/api/user/{id}", new { Nombre = "Cambiado" }, adm)).Data.GetInt32());
        Assert.Equal("Cambiado", Stored(email).Nombre);
        Assert.Equal(HttpStatusCode.NotFound, (await api.Put("/api/user/999999", new { Nombre = "x" }, adm)).Status);

        Assert.Equal(1, (await api.Delete($"/api/user/{id}", adm)).Data.GetInt32());
        // Deleting the same id again gives 404, which shows that the first delete removed the row.
        Assert.Equal(HttpStatusCode.NotFound, (await api.Delete($"/api/user/{id}", adm)).Status);
    }

    [Fact]
    public async Task UserWithTicketsIsNotDeleted()
    {
        var (_, adm) = await api.SignedIn(1);
        var user = ApiFixture.AddUser(ApiFixture.AddClient().ClienteId, 3);
        // One ticket owned by the user is enough to block deletion, and the stored row must
        // survive.
        ApiFixture.AddTicket(user);

        var reply = await api.Delete($"/api/user/{user.Id}", adm);

        Assert.Equal(Errors.ERR_REG_CANNOT_DELETE, reply.Code);
        Assert.Equal(user.Email, Stored(user.Email).Email);
    }

    [Fact]
    public async Task UserReadsAndUpdatesItsProfile()
    {
        var (usr, session) = await api.SignedIn(3);

        var profile = await api.Get("/api/user/profile", session);
        Assert.Equal(usr.Email, profile.Data.GetProperty("Email").GetString());
        Assert.Equal("USR", profile.Data.GetProperty("Role").GetProperty("Codigo").GetString());

        Assert.Equal(1, (await api.Put("/api/user/profile", new { Apellido = "Nuevo" }, session)).Data.GetInt32());
        Assert.Equal("Nuevo", Stored(usr.Email).Apellido);

        // A profile update that tries to change Cuit is refused, and the stored ClienteId must not
        // change.
        Assert.Equal(Errors.ERR_USER_NO_PRIVILEGE_CODE, (await api.Put("/api/user/profile", new { Cuit = ApiFixture.AddClient().Cuit }, session)).Code);
        Assert.Equal(usr.ClienteId, Stored(usr.Email).ClienteId);
    }

    [Fact]
    public async Task ProfileIsOnlyForUsers()
    {
        var (_, adm) = await api.SignedIn(1);
        // Both reading and updating the profile are refused for role-1 sessions with
        // ERR_REG_PROFILE.
        Assert.Equal(Errors.ERR_REG_PROFILE, (await api.Get("/api/user/profile", adm)).Code);
        Assert.Equal(Errors.ERR_REG_PROFILE, (await api.Put("/api/user/profile", new { Apellido = "x" }, adm)).Code);
    }
}
