// The host's part: starts the stand-in nopCommerce host (stubs/Nop) with the Amazon connector plugin,
// and serves the few host pages the plugin's jobs need.
using MelveVo.Plugin.Misc.AmazonConnector;
using Nop.Web.Framework.Infrastructure;

var builder = WebApplication.CreateBuilder(args);
var appData = builder.Configuration["AppData"] ?? Path.Combine(builder.Environment.ContentRootPath, "App_Data");
builder.Services.AddNopHost(builder.Configuration, appData, typeof(AmazonConnectorPlugin).Assembly);
if (builder.Configuration.GetValue("RunScheduleTasks", true))
    builder.Services.AddHostedService<ScheduleTaskTimer>();

var app = builder.Build();
await app.Services.StartNopHostAsync();
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}/{id?}");
app.MapControllerRoute("default", "{controller=Host}/{action=Index}/{id?}");
app.Run();

public partial class Program { }
