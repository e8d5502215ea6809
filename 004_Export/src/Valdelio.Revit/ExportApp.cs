using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Valdelio.Revit;

/// <summary>
/// The add-in's start (Valdelio.addin). When Revit was started with VALDELIO_JOB naming an <see cref="ExportJob"/> file
/// (the Converter does so), it runs that job once Revit is up: opens the model, writes the .3dm, writes
/// "&lt;job&gt;.result" ("OK", "Written=N", "Skipped=N"[, "Log=path"], or one "Failed: …" line) and closes Revit.
/// </summary>
public sealed class ExportApp : IExternalApplication
{
    public const string JobVariable = "VALDELIO_JOB";

    public Result OnStartup(UIControlledApplication application)
    {
        // Without the variable the add-in does nothing, and Revit starts as usual.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(JobVariable)))
            application.ControlledApplication.ApplicationInitialized += OnInitialized;
        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;

    private static void OnInitialized(object? sender, ApplicationInitializedEventArgs e)
    {
        var app = (RevitApp)sender!;
        string jobPath = Environment.GetEnvironmentVariable(JobVariable)!;
        string result;
        // Any failure, including loading the job, becomes the single "Failed" line.
        try { result = Run(app, ExportJob.Load(jobPath)); }
        catch (Exception ex) { result = "Failed: " + ex.GetType().Name + ": " + ex.Message; }

        // Written whole under another name, then renamed: the Converter reads the result as soon as it appears.
        string resultPath = jobPath + ".result", partial = resultPath + ".part";
        File.WriteAllText(partial, result);
        // The two-argument File.Move throws if the target exists, so an old result is removed
        // first.
        File.Delete(resultPath);
        File.Move(partial, resultPath);

        // Revit exits only through the posted command, after this handler returns.
        new UIApplication(app).PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExitRevit));
    }

    private static string Run(RevitApp app, ExportJob job)
    {
        // The model is closed without saving, even when the export throws.
        Document doc = app.OpenDocumentFile(job.RevitPath);
        try
        {
            var items = RevitModelReader.Read(doc, job.Options);
            Rhino3dmExporter.Result r = Rhino3dmExporter.Write(doc, job.Options, items, job.OutputPath);
            return "OK\nWritten=" + r.Written + "\nSkipped=" + r.Skipped + (r.LogPath != null ? "\nLog=" + r.LogPath : "");
        }
        finally { doc.Close(false); }
    }
}
