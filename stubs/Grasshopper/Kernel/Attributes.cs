// Stand-in for Grasshopper's object attributes (IGH_Attributes, GH_Attributes<T>, GH_ComponentAttributes, parameter attributes): layout, rendering and mouse responses on the canvas.
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Lays out and draws object boxes on the canvas. Attributes recompute Bounds from Pivot only
    /// after their layout has been expired. Component attributes size themselves from their
    /// parameters' nicknames and give each input and output parameter one row of their box. Linked
    /// parameter attributes get their bounds only by laying out their parent.
    /// </summary>
    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
    {
        private PointF _pivot;
        private bool _layoutExpired = true;

        protected GH_Attributes(T owner)
        {
            Owner = owner;
        }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public virtual IGH_Attributes Parent => null;
        public RectangleF Bounds { get; set; }
        public bool Selected { get; set; }

        public PointF Pivot
        {
            get => _pivot;
            set
            {
                _pivot = value;
                ExpireLayout();
            }
        }

        public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2f);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2f);

        public void ExpireLayout() => _layoutExpired = true;

        public void PerformLayout()
        {
            if (!_layoutExpired) return;
            _layoutExpired = false;
            Layout();
        }

        protected virtual void Layout()
        {
            Bounds = new RectangleF(Pivot, new SizeF(50f, 20f));
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    /// <summary>A component body: inputs on the left, the name in the middle, outputs on the right.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const float RowHeight = 20f;
        private const float NameLane = 24f;

        public GH_ComponentAttributes(IGH_Component owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            var font = GH_FontServer.StandardAdjusted;
            float Lane(System.Collections.Generic.IEnumerable<IGH_Param> ps) =>
                ps.Select(p => GH_FontServer.StringWidth(p.NickName ?? string.Empty, font) + 10f).DefaultIfEmpty(0f).Max();

            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float inputLane = Lane(inputs);
            float outputLane = Lane(outputs);
            int rows = Math.Max(1, Math.Max(inputs.Count, outputs.Count));
            float height = rows * RowHeight;
            float width = inputLane + NameLane + outputLane;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, width, height);

            LayoutLane(inputs, Bounds.Left, inputLane, height);
            LayoutLane(outputs, Bounds.Right - outputLane, outputLane, height);
        }

        private void LayoutLane(System.Collections.Generic.IList<IGH_Param> ps, float x, float width, float height)
        {
            if (ps.Count == 0) return;
            float step = height / ps.Count;
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].Attributes != null)
                    ps[i].Attributes.Bounds = new RectangleF(x, Bounds.Top + i * step, width, step);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                // Wires are straight lines from the source's output grip to the input's grip here,
                // whereas Grasshopper draws curved wires.
                foreach (var input in Owner.Params.Input)
                    foreach (var source in input.Sources)
                        if (source.Attributes != null && input.Attributes != null)
                            using (var pen = new Pen(Color.FromArgb(150, 0, 0, 0), 2f))
                                graphics.DrawLine(pen, source.Attributes.OutputGrip, input.Attributes.InputGrip);
                return;
            }
            if (channel != GH_CanvasChannel.Objects) return;

            var palette = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? GH_Palette.Error
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, palette))
            {
                foreach (var input in Owner.Params.Input)
                    capsule.AddInputGrip(input.Attributes.InputGrip.Y);
                foreach (var output in Owner.Params.Output)
                    capsule.AddOutputGrip(output.Attributes.OutputGrip.Y);
                // The hidden argument is always false, so in this stub components with preview
                // turned off look like any other; Grasshopper shades them differently.
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }

            var font = GH_FontServer.StandardAdjusted;
            using (var near = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            using (var far = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            using (var centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                foreach (var input in Owner.Params.Input)
                    graphics.DrawString(input.NickName ?? string.Empty, font, Brushes.Black, input.Attributes.Bounds, near);
                foreach (var output in Owner.Params.Output)
                    graphics.DrawString(output.NickName ?? string.Empty, font, Brushes.Black, output.Attributes.Bounds, far);
                if (!string.IsNullOrEmpty(Owner.Message))
                    graphics.DrawString(Owner.Message, font, Brushes.Black,
                        new RectangleF(Bounds.Left, Bounds.Bottom, Bounds.Width, 16f), centre);
            }
        }
    }

    /// <summary>Attributes of a parameter that belongs to a component.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        private readonly IGH_DocumentObject _parent;

        public GH_LinkedParamAttributes(IGH_Param owner, IGH_DocumentObject parent) : base(owner)
        {
            _parent = parent;
        }

        public override IGH_Attributes Parent => _parent?.Attributes;

        protected override void Layout()
        {
            Parent?.PerformLayout();
        }
    }

    /// <summary>Attributes of a free-standing parameter on the canvas.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            // Panels get a fixed 160 by 60 box here, while Grasshopper lets the user resize
            // panels.
            var size = Owner is Special.GH_Panel ? new SizeF(160f, 60f)
                : new SizeF(GH_FontServer.StringWidth(Owner.NickName ?? string.Empty, GH_FontServer.StandardAdjusted) + 20f, 20f);
            Bounds = new RectangleF(Pivot, size);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal))
            {
                capsule.AddInputGrip(InputGrip.Y);
                capsule.AddOutputGrip(OutputGrip.Y);
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }
            string text = Owner is Special.GH_Panel panel ? panel.UserText : Owner.NickName;
            graphics.DrawString(text ?? string.Empty, GH_FontServer.StandardAdjusted, Brushes.Black, Bounds);
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A text panel: its text is its data.</summary>
    public class GH_Panel : GH_Param<Types.GH_String>
    {
        public GH_Panel() : base("Panel", "Panel", "A panel for custom notes and text values", "Params", "Input", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("59e0b89a-e487-49f8-bab8-b5bab16be14c");

        public string UserText { get; private set; } = string.Empty;

        public void SetUserText(string text)
        {
            UserText = text ?? string.Empty;
            SetPersistentData(UserText);
            ExpireDownstream();
        }
    }
}
