using Meldevio.AspNet;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();

var app = builder.Build();
// The languages with a satellite beside the site's assembly, plus the original English.
app.UseRequestLocalizationWithAvailableLanguages(typeof(Program).Assembly.Location, "en");
app.MapControllers();
app.Run();
