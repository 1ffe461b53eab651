/*
 * Registers the host's services before the module's, then after Build adds the module's pipeline
 * and schedules its recurring jobs.
 */
using Example;
using SeldeLia.DevKit.Monitoring;

var builder = WebApplication.CreateBuilder(args);

builder.AddMonitoringHost();
builder.AddMonitoringModule();

var app = builder.Build();

app.UseMonitoringModule();
app.Services.RunMonitoringRecurringJobs();

app.Run();
