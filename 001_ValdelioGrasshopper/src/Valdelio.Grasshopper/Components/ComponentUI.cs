using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using Valdelio.Grasshopper.Components.ComponentUI;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>Source of the bars, legend, reference lines and pie slices of a chart.</summary>
    public interface IBarChartSource
    {
        IReadOnlyList<BarDatum> Bars { get; }
        double BarMax { get; }
        /// <summary>
        /// BarMin and BarMax bound the values that the bars, reference lines and pie slices are
        /// drawn against.
        /// </summary>
        double BarMin { get; }
        string ChartTitle { get; }
        IReadOnlyList<(string Name, Color Colour)> Legend { get; }
        IReadOnlyList<(string Name, double Value, Color Colour)> References { get; }
        IReadOnlyList<(string Name, double Value, Color Colour)> PieSlices { get; }
        string PieTitle { get; }
        bool ShowPie { get; }
        double ChartMaxWidth { get; }
        double ChartHeight { get; }
    }

    /// <summary>A component that exposes draggable numeric inputs.</summary>
    public interface ISliderComponent
    {
        /// <summary>
        /// A read-only list, so a caller can't add or remove sliders through this interface.
        /// </summary>
        IReadOnlyList<ComponentSlider> Sliders { get; }
    }

    /// <summary>A component that owns a long-running task.</summary>
    public interface IBusyOwner
    {
        /// <summary>True while the owned long-running task is still in flight.</summary>
        bool Busy { get; }

        /// <summary>Ask the owned run to abandon.</summary>
        void CancelRun();
    }

    /// <summary>
    /// Thinking is a separate role. A switch over ChatRole needs a case for all four values, not
    /// just the three conversational ones.
    /// </summary>
    public enum ChatRole { User, Assistant, System, Thinking }

    public interface IChatCanvasOwner
    {
        IReadOnlyList<ChatEntry> ChatEntries { get; }
        bool ChatBusy { get; }
        string ChatFooter { get; }
        string ChatBusyLabel { get; }
        double ChatPanelHeight { get; }
        double ChatPanelWidth { get; }
        float ChatTextSize { get; }

        void ChatSubmit(string text);

        void ChatAttachFiles(string[] paths);
        void ChatAttachImage(Image image);

        /// <summary>
        /// Read-only view; attachments are added through ChatAttachFiles or ChatAttachImage and
        /// removed through ChatRemoveAttachment.
        /// </summary>
        IReadOnlyList<string> ChatPendingAttachments { get; }
        Image ChatPendingThumbnail(int index);
        void ChatRemoveAttachment(int index);
    }
}
