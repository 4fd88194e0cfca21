using System.Text;
using DRAVIRIO.Tickets.API.Middlewares;
using DRAVIRIO.Tickets.API.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

// VALDELIODecript2Helper's Strings.Asc/Strings.Chr need code page 1252.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers()
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
// One HostService per request: HostMiddleware sets the request's host on it.
builder.Services.AddScoped<HostService>();
builder.Services.AddScoped<BatchService>();

var app = builder.Build();

DRAVIRIO.Tickets.API.ConfigurationManager.AppSetting = app.Configuration;

app.UseHostMiddleware();
app.UseStaticFiles();
app.MapControllers();

app.Run();

public partial class Program { }
