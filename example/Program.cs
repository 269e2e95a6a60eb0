using Codeer.LowCode.Blazor.RequestInterfaces;
using Example;
using Example.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's wwwroot and the scoped stylesheets from the build, in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// Each browser circuit gets its own host services, so its records start empty.
builder.Services.AddScoped<ScriptLog>();
builder.Services.AddScoped(sp => new Services(ExampleDesign.Create(sp.GetRequiredService<ScriptLog>())));

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
