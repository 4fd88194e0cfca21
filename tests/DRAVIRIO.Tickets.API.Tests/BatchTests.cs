/*
 * Runs the close-and-notice batch through its HTTP endpoint against the shared database. The day
 * counts are read from the same web parameters the service uses. The results are checked by
 * reading the CRM headers again and by searching the log files, which record the warning email.
 */
using System.Net;
using DRAVIRIO.Tickets.API.Data;

namespace DRAVIRIO.Tickets.API.Tests;

[Collection("api")]
public class BatchTests(ApiFixture api)
{
    private static string Parametro(string codigo)
    {
        using var db = new DataContext();
        return db.WebParametro.Single(p => p.Codigo == codigo).Valor;
    }

    /// <summary>
    /// Joins every .txt file under the configured log folder into one string for the Contains
    /// checks.
    /// </summary>
    private string Logs() => string.Concat(Directory.GetFiles(Path.Combine(api.WorkDir, ConfigurationManager.AppSetting["LogPath"]), "*.txt", SearchOption.AllDirectories).Select(File.ReadAllText));

    [Fact]
    public async Task IdlePendingTicketsAreClosedOrWarned()
    {
        int cierre = int.Parse(Parametro(Constants.PARAMETER_CLOSETKT)), aviso = int.Parse(Parametro(Constants.PARAMETER_NOTICETKT));
        var user = ApiFixture.AddUser(ApiFixture.AddClient().ClienteId, 3);
        // Started cierre days ago, and its only reply is in state 11, which does not count; zero
        // days remain, so this header is closed.
        var idle = ApiFixture.AddCab(ApiFixture.AddTicket(user), inicio: DateTime.Today.AddDays(-cierre).AddHours(8));
        ApiFixture.AddReply(idle, DateTime.Now, "anulada", estado: 11);
        var warned = ApiFixture.AddCab(ApiFixture.AddTicket(user), inicio: DateTime.Today.AddDays(-cierre - 5));
        // The last reply is dated aviso - cierre days from today, so the close date falls exactly
        // aviso days ahead and a warning is sent. Example: cierre 10 and aviso 3 give a reply
        // seven days ago.
        ApiFixture.AddReply(warned, DateTime.Today.AddDays(aviso - cierre).AddHours(9), "última");
        // A header in state 2 and an already closed one are outside the pending query and must be
        // left as they are.
        var inProcess = ApiFixture.AddCab(ApiFixture.AddTicket(user), estado: 2, inicio: DateTime.Today.AddDays(-cierre - 5));
        var closed = ApiFixture.AddCab(ApiFixture.AddTicket(user), inicio: DateTime.Today.AddDays(-cierre - 5), cerrado: true);

        Assert.Equal(HttpStatusCode.OK, (await api.Get("/api/batch/noticeandclosetkt")).Status);

        using var db = new DataContext();
        var cabs = db.QSACRMTicketCab.ToDictionary(c => c.Regis_QSACRMTktCab);
        Assert.True(cabs[idle.Regis_QSACRMTktCab].Cerrado);
        Assert.NotNull(cabs[idle.Regis_QSACRMTktCab].FechaCierre_QSACRMTktCab);
        Assert.False(cabs[warned.Regis_QSACRMTktCab].Cerrado);
        Assert.False(cabs[inProcess.Regis_QSACRMTktCab].Cerrado);
        Assert.Equal(closed.FechaCierre_QSACRMTktCab, cabs[closed.Regis_QSACRMTktCab].FechaCierre_QSACRMTktCab);

        string logs = Logs();
        Assert.Contains($"Su ticket {warned.Numero_QSACRMTktCab} se cerrará dentro de {aviso} días", logs);
        // The warning is addressed to the development emails because the fixture's host is the
        // development one.
        Assert.Contains("Se enviara el mail a: " + Parametro(Constants.PARAMETER_DEVEMAILS), logs);
        Assert.DoesNotContain($"Su ticket {inProcess.Numero_QSACRMTktCab} ", logs);
    }

    [Fact]
    public async Task BatchAnswersBadRequestWhenItFails()
    {
        using var db = new DataContext();
        var cierre = db.WebParametro.Single(p => p.Codigo == Constants.PARAMETER_CLOSETKT);
        string valor = cierre.Valor;
        // A non-numeric value makes the batch throw, and the endpoint answers 400. The finally
        // block restores the value for the other tests sharing the database.
        cierre.Valor = "diez";
        db.SaveChanges();
        try
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await api.Get("/api/batch/noticeandclosetkt")).Status);
        }
        finally
        {
            cierre.Valor = valor;
            db.SaveChanges();
        }
    }
}
