/*
 * Covers the client and CRM lookup endpoints: the systems of a key and of a client, phone
 * prefixes, the CUIT lookup and the modules of a key. Each test builds its own client, so rows
 * saved by other tests do not change the results.
 */
using System.Net;
using DRAVIRIO.Tickets.API.Models.Data;

namespace DRAVIRIO.Tickets.API.Tests;

[Collection("api")]
public class CrmTests(ApiFixture api)
{
    [Fact]
    public async Task SystemsOfAKeyComeBackOnceEach()
    {
        var client = ApiFixture.AddClient();
        var (_, session) = await api.SignedIn(3, client.ClienteId);
        var second = ApiFixture.Save(new QSACRMSistema { Descripcion = "Sueldos" });
        // The same system is linked twice to the key, and a third system only through an inactive
        // link. Each active system must come back once, and the inactive one not at all.
        ApiFixture.Save(new QSACRMClienteSistema { RegisQSACRMSis = second.Id, RegisQSACRMCliLlav = client.KeyId, RegisQSACRMCli = client.RegisQSACRMCli, ActivoQSACRMCliSis = true });
        ApiFixture.Save(new QSACRMClienteSistema { RegisQSACRMSis = second.Id, RegisQSACRMCliLlav = client.KeyId, RegisQSACRMCli = client.RegisQSACRMCli, ActivoQSACRMCliSis = true });
        var inactive = ApiFixture.Save(new QSACRMSistema { Descripcion = "Inactivo" });
        ApiFixture.Save(new QSACRMClienteSistema { RegisQSACRMSis = inactive.Id, RegisQSACRMCliLlav = client.KeyId, RegisQSACRMCli = client.RegisQSACRMCli, ActivoQSACRMCliSis = false });

        var systems = (await api.Get($"/api/client/systems/{client.Key}", session)).Data.EnumerateArray().Select(s => s.GetProperty("Id").GetInt32());

        // Order() sorts the ids, so the check does not depend on the order of the answer.
        Assert.Equal(new[] { client.SistemaId, second.Id }, systems.Order());
        // An unknown key answers with its own error code, which Reply.Code finds in either
        // response shape.
        Assert.Equal(Errors.ERR_SYSTEMS_BEYKEY_NOTFOUND_CODE, (await api.Get("/api/client/systems/NO-EXISTE", session)).Code);
    }

    [Fact]
    public async Task SystemsOfAClient()
    {
        var client = ApiFixture.AddClient();
        var (_, session) = await api.SignedIn(3, client.ClienteId);

        var systems = (await api.Get($"/api/client/systems/client/{client.ClienteId}", session)).Data;

        Assert.Equal(client.SistemaId, systems.EnumerateArray().Single().GetProperty("Id").GetInt32());
        // An unknown client id answers with its own error code.
        Assert.Equal(Errors.ERR_SYSTEMS_CLIENTID_NOTFOUND_CODE, (await api.Get("/api/client/systems/client/999999", session)).Code);
    }

    [Fact]
    public async Task PhonesNeedNoSession()
    {
        // Saved straight in the database; the request below sends no session header.
        var pais = ApiFixture.Save(new WebCelularPais { ValorDesplegado = "Argentina (+54)", ValorEnviar = "54", MinCaracteres = 10, MaxCaracteres = 10 });

        var phones = (await api.Get("/api/client/systems/phones")).Data.EnumerateArray();

        Assert.Contains(phones, p => p.GetProperty("Id").GetInt32() == pais.Id && p.GetProperty("ValorEnviar").GetString() == "54");
    }

    [Fact]
    public async Task CuitIsValidatedWithAndWithoutHyphens()
    {
        var client = ApiFixture.AddClient();
        // Example: 30000000079 becomes 30-00000007-9. The second hyphen goes at index 11 because
        // the first one shifted the digits one place.
        string hyphens = client.Cuit.Insert(2, "-").Insert(11, "-");

        Assert.Equal(client.ClienteId, (await api.Get($"/api/client/{client.Cuit}")).Data.GetProperty("Id").GetInt32());
        Assert.Equal(client.ClienteId, (await api.Get($"/api/client/{hyphens}")).Data.GetProperty("Id").GetInt32());

        var unknown = await api.Get("/api/client/20-99999999-0");
        Assert.Equal(HttpStatusCode.BadRequest, unknown.Status);
        // This error code is read from the top-level Code of the body, not through Data or Error.
        Assert.Equal(Errors.ERR_CUIT_NOT_FOUND_CODE, unknown.Body.GetProperty("Code").GetInt32());
    }

    [Fact]
    public async Task ModulesOfTheKeyForTheSystemAndForAllSystems()
    {
        // A link row of no client first, so the system's Id and its link row's id differ.
        ApiFixture.Save(new QSACRMClienteSistema());
        var client = ApiFixture.AddClient();
        // Guards the premise of this test before the modules are added.
        Assert.NotEqual(client.SistemaId, client.ClienteSistemaId);
        var (_, session) = await api.SignedIn(3, client.ClienteId);
        int bancos = ApiFixture.AddModule(client, "Bancos", 1);
        // Asientos is saved after Bancos yet expected first. A module of system 0 is expected
        // along with system 1's, while system 2's and the inactive link are not.
        int asientos = ApiFixture.AddModule(client, "Asientos", 0);
        ApiFixture.AddModule(client, "Otro sistema", 2);
        ApiFixture.AddModule(client, "Inactivo", 1, activo: false);

        // The route takes the system's Id, which the extra link row saved at the start keeps
        // different from the link row's id.
        var modulos = (await api.Get($"/api/client/modulos/{client.SistemaId}/{client.Key}", session)).Data.EnumerateArray();

        Assert.Equal(new[] { (asientos, "Asientos"), (bancos, "Bancos") }, modulos.Select(m => (m.GetProperty("Id").GetInt32(), m.GetProperty("Modulo").GetString())));
        Assert.Equal(Errors.ERR_MOD_NOTEXIST_CODE, (await api.Get($"/api/client/modulos/{client.SistemaId}/NO-EXISTE", session)).Code);
    }
}
