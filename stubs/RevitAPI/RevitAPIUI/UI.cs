// Stand-in for the Revit API (RevitAPIUI.dll): external applications, their startup object and posted commands.
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    /// <summary>What an add-in's class named in an .addin manifest (Type="Application") implements.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIControlledApplication
    {
        internal UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }
        public ControlledApplication ControlledApplication { get; }
    }

    public enum PostableCommand { ExitRevit }

    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; }
        internal PostableCommand Command { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new(postableCommand);
    }

    public class UIApplication
    {
        /// <summary>Commands posted during an API call; Revit runs them once the call has returned.</summary>
        internal static readonly Queue<RevitCommandId> Posted = new();
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        public void PostCommand(RevitCommandId commandId) => Posted.Enqueue(commandId);
    }
}
