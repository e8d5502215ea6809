// Stand-in for the Revit API (RevitAPI.dll): the application objects an external application reaches at startup.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The running Revit session.</summary>
    public class Application
    {
        internal readonly List<Document> Documents = new();
        internal Application(string versionNumber) { VersionNumber = versionNumber; }
        public string VersionNumber { get; }

        public Document OpenDocumentFile(string fileName)
        {
            var doc = Document.Read(fileName);
            Documents.Add(doc);
            return doc;
        }
    }

    /// <summary>The session as an external application sees it during OnStartup.</summary>
    public class ControlledApplication
    {
        private readonly Application _app;
        internal ControlledApplication(Application app) { _app = app; }
        public string VersionNumber => _app.VersionNumber;
        /// <summary>Raised once Revit has started up completely; the sender is the Application.</summary>
        public event EventHandler<ApplicationInitializedEventArgs>? ApplicationInitialized;
        internal void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(_app, new ApplicationInitializedEventArgs());
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs { }
}
