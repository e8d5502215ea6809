/*
 * Widens a Grasshopper chat component, hangs a chat panel below it, and paints a message thread,
 * pending attachments and a composer. Layout sizes every rectangle and caches wrapped message
 * lines. Painting happens in the canvas post-paint event rather than in Render. When the canvas
 * zoom is at least 0.5 and no zoom change is in progress, two native WinForms controls are placed
 * over the panel: ChatHistoryPanel for the thread and ChatInputControl for typing. Whenever either
 * control is hidden (for example locked, busy, zoomed out or mid-zoom), its area is drawn with
 * GDI+ instead. User actions go to the owner through IChatCanvasOwner, and a faulted native
 * control is disposed and rebuilt on a later paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Valdelio.Core.Chat;
using Valdelio.Grasshopper.Components;
using Valdelio.Grasshopper.Helpers;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Localization;
using Dialogs = Rhino.UI.Dialogs;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Renders the chat component with a card-style thread, rich markup,
    /// pasted images and composer controls.
    /// </summary>
    public class ChatComponentAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Layout constants in canvas units. Native controls multiply them by the viewport zoom,
        /// while the GDI+ fallback uses them as they stand.
        /// </summary>
        private const float PanelGap = 4f;
        private const float SideInset = 8f;
        private const float HistoryTopInset = 4f;
        private const float ComposerHeight = 38f;
        private const float ScrollBarWidth = 9f;
        private const float ArrowButtonHeight = 14f;
        private const float EntrySpacingRegular = 6f;
        private const float BubblePadding = 6f;
        private const float EntrySpacingCompact = 2f;
        private const float ChipHeight = 16f;
        private const float AttachmentStripHeight = 56f;
        private const float DefaultTextSize = 6.75f;

        /// <summary>
        /// Font sets for the GDI+ fallback, rebuilt by EnsureFonts whenever the owner's text size
        /// changes.
        /// </summary>
        private FontSet regularFonts;
        private FontSet monoFonts;
        private FontSet italicFonts;
        /// <summary>
        /// Null when the owning component does not implement IChatCanvasOwner. Rendering then falls
        /// back to the base attributes, and the mouse handlers skip the chat behaviour.
        /// </summary>
        private readonly IChatCanvasOwner chatOwner;
        /// <summary>
        /// Rectangles in canvas coordinates, all recomputed by Layout. The paint, hit-test and
        /// native-control placement code read them, so they must stay in step with each other.
        /// </summary>
        private RectangleF panelRect;
        private RectangleF componentRect;
        private RectangleF historyRect;
        private RectangleF composerRect;
        private RectangleF scrollTrackRect;
        private RectangleF scrollThumbRect;
        private RectangleF scrollUpRect;
        private RectangleF scrollDownRect;
        private RectangleF attachmentRect;
        /// <summary>
        /// Scroll state of the GDI+ thread: scrollOffset runs from 0 to maxScroll, and maxScroll is
        /// the content height minus the visible history height, never below zero.
        /// </summary>
        private float scrollOffset;
        private float maxScroll;
        private float contentHeight;
        /// <summary>
        /// Only one drag runs at a time. dragStartY and dragStartOffset record the pointer and the
        /// offset at mouse down, so moves are applied relative to the start of the drag.
        /// </summary>
        private bool draggingThumb;
        private bool draggingHistory;
        private float dragStartY;
        private float dragStartOffset;
        private ChatInputControl inputControl;
        /// <summary>
        /// Canvas whose post-paint event is subscribed. Painting is driven from that event, so this
        /// must be unhooked when the attributes stop being current.
        /// </summary>
        private GH_Canvas hookedCanvas;
        /// <summary>
        /// True during a paint in which the zoom differs from the previous paint. It keeps both
        /// native controls hidden until the repaint timer fires.
        /// </summary>
        private bool zoomChanged;
        private System.Windows.Forms.Timer repaintTimer;
        private Bitmap componentLogo;
        private ChatHistoryPanel historyPanel;

        /// <summary>
        /// Every font created by CreateFontSet for the fallback sets is appended here.
        /// </summary>
        private readonly List<Font> ownedFonts = new List<Font>();
        private float fontTextSize = -1f;
        /// <summary>
        /// Entry count seen at the last Layout. A change scrolls the thread to its end.
        /// </summary>
        private int knownEntryCount = -1;
        private int selectedEntry = -1;
        /// <summary>
        /// Remove-button hit areas paired with attachment indexes. DrawAttachments rebuilds this
        /// list on every paint, and RespondToMouseDown reads it.
        /// </summary>
        private readonly List<(RectangleF, int)> attachmentHitRects = new List<(RectangleF, int)>();
        private readonly List<EntryLayout> entryLayouts = new List<EntryLayout>();
        /// <summary>
        /// Cache keys for entryLayouts: the wrap width and the entry count used to build them.
        /// Setting layoutEntryCount to -1 forces the next build.
        /// </summary>
        private float layoutWidth = -1f;
        private int layoutEntryCount = -1;
        /// <summary>
        /// Zoom seen at the previous paint, or -1 when there is nothing to compare against. The
        /// repaint timer resets it so the next paint does not count as a zoom change.
        /// </summary>
        private float lastZoom = -1f;

        private static readonly Color PanelBackground = Color.White;
        private static readonly Color PanelBorder = Color.FromArgb(220, 223, 227);
        private static readonly Color UserBubble = Color.FromArgb(221, 235, 251);
        private static readonly Color AssistantBubble = Color.FromArgb(241, 243, 244);
        private static readonly Color BodyText = Color.FromArgb(42, 46, 51);
        private static readonly Color MutedText = Color.FromArgb(138, 144, 152);
        private static readonly Color ComposerBackground = Color.FromArgb(234, 236, 239);
        private static readonly Color PlaceholderText = Color.FromArgb(154, 160, 166);
        private static readonly Color ButtonBackground = Color.FromArgb(236, 239, 242);
        private static readonly Color ButtonBorder = Color.FromArgb(182, 188, 196);
        private static readonly Color ButtonHover = Color.FromArgb(241, 243, 244);
        private static readonly Color SelectionOutline = Color.FromArgb(33, 99, 175);
        /// <summary>
        /// The first candidate family whose FontFamily can be constructed, with generic sans-serif
        /// as the last resort.
        /// </summary>
        private static readonly FontFamily ChatFontFamily = FindFontFamily(StringTable.TextValue135(), StringTable.TextValue258(), StringTable.TextValue238(), StringTable.TextValue259());
        /// <summary>
        /// A graphics object over a 1×1 bitmap, so text can be measured during Layout when no paint
        /// Graphics exists.
        /// </summary>
        private static readonly Graphics MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));
        private static readonly Bitmap SendIcon = LoadLogo();
        private static readonly StringFormat TypographicFormat = CreateTypographicFormat();

        public ChatComponentAttributes(GH_Component owner) : base(owner)
        {
            // The `as` cast leaves chatOwner null for owners that do not implement the interface,
            // rather than throwing.
            chatOwner = owner as IChatCanvasOwner;
        }

        /// <summary>
        /// System and Thinking entries sit 2 units apart, and chat bubbles sit 6 units apart.
        /// Layout, paint and hit-testing all use this, so the entry positions agree.
        /// </summary>
        private static float EntrySpacing(ChatRole role) => role == ChatRole.System || role == ChatRole.Thinking ? EntrySpacingCompact : EntrySpacingRegular;

        /// <summary>
        /// The owner's size wins only when it is positive. Zero, a negative value or a missing
        /// owner gives 6.75.
        /// </summary>
        private float TextSize => chatOwner != null && chatOwner.ChatTextSize > 0f ? chatOwner.ChatTextSize : DefaultTextSize;

        /// <summary>
        /// Falls through several options until a font can be built. First the requested family in
        /// the requested style, then the string-table fallback families that offer the style, then
        /// generic sans-serif. Last comes the requested family in its default style. Each step
        /// swallows exceptions, because constructing a missing family or an unavailable style
        /// throws.
        /// </summary>
        private static Font CreateFont(FontFamily family, float size, FontStyle style)
        {
            try { if (family.IsStyleAvailable(style)) return new Font(family, size, style); } catch { }
            foreach (var name in new[] { StringTable.TextValue135(), StringTable.TextValue238(), StringTable.TextValue239(), StringTable.TextValue240() })
                try
                {
                    var fallback = new FontFamily(name);
                    if (fallback.IsStyleAvailable(style)) return new Font(fallback, size, style);
                }
                catch { }
            try { return new Font(FontFamily.GenericSansSerif, size, style); }
            catch { }
            return new Font(family, size);
        }

        /// <summary>
        /// Builds four variants that share a size and add bold and/or italic to the base style.
        /// Each font is appended to the caller's list, so whoever holds that list owns the fonts.
        /// The history panel disposes its own list in Dispose.
        /// </summary>
        private static FontSet CreateFontSet(List<Font> owned, FontFamily family, float size, FontStyle style)
        {
            var set = new FontSet
            {
                Regular = CreateFont(family, size, style),
                Bold = CreateFont(family, size, style | FontStyle.Bold),
                Italic = CreateFont(family, size, style | FontStyle.Italic),
                BoldItalic = CreateFont(family, size, style | FontStyle.Bold | FontStyle.Italic)
            };
            owned.Add(set.Regular);
            owned.Add(set.Bold);
            owned.Add(set.Italic);
            owned.Add(set.BoldItalic);
            return set;
        }

        /// <summary>
        /// Lazy rebuild: nothing happens while the size is within 0.01 of the last build and the
        /// sets exist. Otherwise regular, monospace and italic sets are all recreated at the new
        /// size.
        /// </summary>
        private void EnsureFonts()
        {
            float size = TextSize;
            if (Math.Abs(size - fontTextSize) < 0.01f && regularFonts != null)
                return;
            fontTextSize = size;
            regularFonts = CreateFontSet(ownedFonts, ChatFontFamily, size, FontStyle.Regular);
            monoFonts = CreateFontSet(ownedFonts, FontFamily.GenericMonospace, size, FontStyle.Regular);
            italicFonts = CreateFontSet(ownedFonts, ChatFontFamily, size, FontStyle.Italic);
        }

        /// <summary>
        /// These properties route through EnsureFonts, so any use after a text-size change sees
        /// fonts at the new size.
        /// </summary>
        private FontSet RegularFonts { get { EnsureFonts(); return regularFonts; } }

        private FontSet MonoFonts { get { EnsureFonts(); return monoFonts; } }

        private FontSet ItalicFonts { get { EnsureFonts(); return italicFonts; } }

        /// <summary>
        /// Both hint and label text use the Regular member of the italic set, which is already
        /// italic because that set was built with FontStyle.Italic.
        /// </summary>
        private Font HintFont => ItalicFonts.Regular;

        private Font LabelFont => ItalicFonts.Regular;

        /// <summary>
        /// Returns the first name that constructs without throwing.
        /// </summary>
        private static FontFamily FindFontFamily(params string[] names)
        {
            foreach (string name in names)
                try
                {
                    return new FontFamily(name);
                }
                catch
                {
                }
            return FontFamily.GenericSansSerif;
        }

        /// <summary>
        /// The owner's size is raised to a floor of 280 wide and 160 high. Without an owner, 360 ×
        /// 300 is used.
        /// </summary>
        private float PanelWidth => (float)Math.Max(280.0, chatOwner?.ChatPanelWidth ?? 360.0);

        private float PanelHeight => (float)Math.Max(160.0, chatOwner?.ChatPanelHeight ?? 300.0);

        protected override void Layout()
        {
            // The base layout first sizes the component body and positions its parameters.
            // Widening is then applied on top of that result.
            base.Layout();
            RectangleF bounds = Bounds;
            // Example: a body 120 wide with PanelWidth 360 becomes 360 wide, giving shift 240.
            // Each output parameter moves right by 240 so its grip stays on the new right edge.
            float width = Math.Max(PanelWidth, bounds.Width);
            float shift = width - bounds.Width;
            if (shift > 0f)
                foreach (var output in Owner.Params.Output)
                {
                    var attributes = output.Attributes;
                    attributes.Pivot = new PointF(attributes.Pivot.X + shift, attributes.Pivot.Y);
                    attributes.Bounds = new RectangleF(attributes.Bounds.X + shift, attributes.Bounds.Y, attributes.Bounds.Width, attributes.Bounds.Height);
                }
            componentRect = new RectangleF(bounds.X, bounds.Y, width, bounds.Height);
            // The panel starts PanelGap below the widened body and is as wide as it.
            panelRect = new RectangleF(bounds.X, componentRect.Bottom + PanelGap, width, PanelHeight);

            // Attachment height adapts to whether screenshots are pending.
            int attachmentCount = chatOwner?.ChatPendingAttachments?.Count ?? 0;
            // Any pending item with a thumbnail selects the tall strip. The loop stops at the
            // first one found.
            bool thumbnails = false;
            for (int i = 0; i < attachmentCount && chatOwner != null; i++)
                if (chatOwner.ChatPendingThumbnail(i) != null) { thumbnails = true; break; }
            // The strip is 64 high with thumbnails, 20 for file chips only, and 0 with nothing
            // pending. It is carved out of the history area, not added to the panel.
            float attachmentHeight = attachmentCount > 0 ? thumbnails ? 64f : 20f : 0f;

            float top = panelRect.Top + HistoryTopInset;
            // Example with PanelHeight 300 and no attachments: the history runs from top+4 to
            // bottom−46, so it is 250 high. It ends 4 units above the composer, which sits between
            // bottom−42 and bottom−4.
            float bottom = panelRect.Bottom - ComposerHeight - SideInset - attachmentHeight;
            // The history leaves room on the right for the scroll bar column.
            historyRect = new RectangleF(panelRect.X + SideInset, top, panelRect.Width - 2f * SideInset - ScrollBarWidth, bottom - top);
            composerRect = new RectangleF(panelRect.X + SideInset, panelRect.Bottom - ComposerHeight - 4f, panelRect.Width - 2f * SideInset, ComposerHeight);
            // The attachment strip sits directly above the composer.
            attachmentRect = new RectangleF(panelRect.X + SideInset, composerRect.Top - attachmentHeight, panelRect.Width - 2f * SideInset, attachmentHeight);

            // The offset is clamped after recalculating the content height, so
            // resizing the component or deleting messages never leaves the
            // history off-canvas. New messages scroll to the end.
            BuildLayouts(historyRect.Width);
            // Content shorter than the view gives maxScroll 0, which disables the scroll bar and
            // dragging.
            maxScroll = Math.Max(0f, contentHeight - historyRect.Height);
            if (chatOwner != null && chatOwner.ChatEntries.Count != knownEntryCount)
            {
                scrollOffset = maxScroll;
                knownEntryCount = chatOwner.ChatEntries.Count;
            }
            scrollOffset = Clamp(scrollOffset, 0f, maxScroll);
            // The scroll bar is a column with an arrow button at each end and the track between
            // them, 1 unit from each button.
            float barX = panelRect.Right - SideInset - ScrollBarWidth + 1f;
            scrollUpRect = new RectangleF(barX, historyRect.Top, ScrollBarWidth, ArrowButtonHeight);
            scrollDownRect = new RectangleF(barX, historyRect.Bottom - ArrowButtonHeight, ScrollBarWidth, ArrowButtonHeight);
            scrollTrackRect = new RectangleF(barX, scrollUpRect.Bottom + 1f, ScrollBarWidth, scrollDownRect.Top - scrollUpRect.Bottom - 2f);
            // The thumb height is proportional to the visible share, with a minimum of 18.
            // Example: a 250 high view of 1000 units of content with a 220 track gives
            // 220·250/1000 = 55.
            float thumbHeight = maxScroll > 0f ? Math.Max(18f, scrollTrackRect.Height * historyRect.Height / contentHeight) : scrollTrackRect.Height;
            float ratio = maxScroll > 0f ? scrollOffset / maxScroll : 0f;
            // The thumb slides through the track height minus its own height in proportion to
            // offset/maxScroll. At the end of the thread it touches the down button.
            scrollThumbRect = new RectangleF(scrollTrackRect.X, scrollTrackRect.Y + ratio * (scrollTrackRect.Height - thumbHeight), scrollTrackRect.Width, thumbHeight);

            // Bounds are extended to the panel bottom so clicks inside the panel reach these
            // attributes' mouse handlers.
            Bounds = RectangleF.FromLTRB(componentRect.Left, componentRect.Top, componentRect.Right, panelRect.Bottom);
        }

        /// <summary>
        /// Wraps each entry's parsed markup into lines of styled runs and records heights and
        /// widths for painting. contentHeight becomes the sum of the heights plus each entry's role
        /// spacing.
        /// </summary>
        private void BuildLayouts(float width)
        {
            var source = chatOwner?.ChatEntries;
            if (source == null)
            {
                entryLayouts.Clear();
                contentHeight = 0f;
                return;
            }
            // Full markup layout is the expensive part of chat rendering and
            // scrolling, so it is cached per transcript length and width.
            if (Math.Abs(width - layoutWidth) < 0.5f && source.Count == layoutEntryCount)
            {
                // On a cache hit only the total height is recomputed, which needs no text
                // measurement.
                contentHeight = entryLayouts.Sum(x => x.Height + EntrySpacing(x.Entry.Role));
                return;
            }
            layoutWidth = width;
            layoutEntryCount = source.Count;
            entryLayouts.Clear();
            foreach (var entry in source)
            {
                if (entry.Role == ChatRole.Thinking)
                {
                    // Thinking text is a string-table prefix chosen by the collapsible and
                    // expanded state, then the entry text. When expanded and Detail is non-empty,
                    // a separator and the detail are appended.
                    var text = (entry.Collapsible ? entry.Expanded ? StringTable.TextValue242() : StringTable.TextValue241() : StringTable.TextValue62())
                        + (entry.Text ?? string.Empty)
                        + (entry.Expanded && !string.IsNullOrEmpty(entry.Detail) ? StringTable.TextValue243() + entry.Detail : StringTable.TextValue62());
                    // Thinking lines use the italic set and nearly the full width, because they
                    // are drawn without a bubble.
                    var thinkingLines = WrapRuns(ChatMarkup.Parse(text), ItalicFonts, width - 8f);
                    // One unit of leading is added to the font height. DrawEntry advances by this
                    // same LineHeight.
                    float thinkingLineHeight = ItalicFonts.Regular.GetHeight(MeasureGraphics) + 1f;
                    entryLayouts.Add(new EntryLayout
                    {
                        Entry = entry,
                        Lines = thinkingLines,
                        Height = thinkingLines.Count * thinkingLineHeight + 2f,
                        LineHeight = thinkingLineHeight,
                        MaxWidth = thinkingLines.Count == 0 ? 0f : thinkingLines.Max(MeasureLine)
                    });
                    continue;
                }

                // Only assistant text that passes LooksLikeCode switches to the monospace set.
                bool code = entry.Role == ChatRole.Assistant && LooksLikeCode(entry.Text);
                var fonts = entry.Role == ChatRole.System ? ItalicFonts : code ? MonoFonts : RegularFonts;
                // System lines span nearly the full width. Bubbles wrap at 86% of the width minus
                // 12 for their padding. Example: width 335 gives 335·0.86−12 ≈ 276.1.
                float wrapWidth = entry.Role == ChatRole.System ? width - 8f : width * 0.86f - 12f;
                var lines = WrapRuns(ChatMarkup.Parse(entry.Text), fonts, wrapWidth);
                float lineHeight = fonts.Regular.GetHeight(MeasureGraphics) + 1f;
                float imageWidth = 0f, imageHeight = 0f;
                // Images with a zero dimension are ignored, so the entry is laid out as text only.
                if (entry.Image != null && entry.Image.Width > 0 && entry.Image.Height > 0)
                {
                    float targetWidth = width * 0.72f;
                    // Scale is capped at 1, so images are shrunk to 72% of the width but never
                    // enlarged. Example: 800×600 at width 335 targets 241.2, giving scale ≈ 0.3015
                    // and about 241×181. Each side has a floor of 24.
                    float scale = Math.Min(1f, targetWidth / entry.Image.Width);
                    imageWidth = Math.Max(24f, entry.Image.Width * scale);
                    imageHeight = Math.Max(24f, entry.Image.Height * scale);
                }
                // System text gets 2 units of slack. Bubbles add BubblePadding above and below the
                // lines.
                float textHeight = entry.Role == ChatRole.System ? lines.Count * lineHeight + 2f : lines.Count * lineHeight + 2f * BubblePadding;
                entryLayouts.Add(new EntryLayout
                {
                    Entry = entry,
                    Lines = lines,
                    Height = textHeight + (imageHeight > 0f ? imageHeight + 4f : 0f),
                    LineHeight = lineHeight,
                    MaxWidth = lines.Count == 0 ? 0f : lines.Max(MeasureLine),
                    ImageWidth = imageWidth,
                    ImageHeight = imageHeight
                });
            }
            contentHeight = entryLayouts.Sum(x => x.Height + EntrySpacing(x.Entry.Role));
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // This component hosts live WinForms controls, so the object channel
            // is painted after the canvas has drawn its own objects.
            if (channel != GH_CanvasChannel.Objects || chatOwner == null)
            {
                base.Render(canvas, graphics, channel);
                return;
            }
            // For the Objects channel nothing is drawn here. The first render only subscribes to
            // the canvas, and OnCanvasPostPaint paints the whole component.
            HookCanvas(canvas);
        }

        // One timer repaints once the canvas zoom has settled and then stops.
        private void ScheduleRepaint()
        {
            if (repaintTimer == null)
            {
                repaintTimer = new System.Windows.Forms.Timer { Interval = 80 };
                repaintTimer.Tick += OnRepaintTimerTick;
            }
            // Stop then Start restarts the 80 ms interval, so a continuous zoom keeps pushing the
            // tick back until it pauses.
            repaintTimer.Stop();
            repaintTimer.Start();
        }

        /// <summary>
        /// Subscribes to one canvas at a time. Painting on a different canvas moves the
        /// subscription there.
        /// </summary>
        private void HookCanvas(GH_Canvas canvas)
        {
            if (ReferenceEquals(hookedCanvas, canvas)) return;
            UnhookCanvas();
            canvas.CanvasPostPaintObjects += OnCanvasPostPaint;
            hookedCanvas = canvas;
        }

        private void UnhookCanvas()
        {
            if (hookedCanvas == null) return;
            // Exceptions are swallowed so teardown can continue even if the canvas is already
            // gone.
            try { hookedCanvas.CanvasPostPaintObjects -= OnCanvasPostPaint; } catch { }
            hookedCanvas = null;
        }

        /// <summary>
        /// Each control is hidden in its own try block, so a failure on one still hides the other.
        /// </summary>
        private void HideNativeControls()
        {
            try
            {
                if (inputControl != null)
                    inputControl.Visible = false;
            }
            catch
            {
            }
            try
            {
                if (historyPanel != null)
                    historyPanel.Visible = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Painting runs here, after the canvas has drawn its objects, so the component and its
        /// native controls stay on top.
        /// </summary>
        private void OnCanvasPostPaint(GH_Canvas canvas)
        {
            try
            {
                // If these attributes were replaced on the owner, or the owner left its document,
                // nothing further should paint. Controls are hidden and the event is unhooked for
                // good.
                if (chatOwner == null || !ReferenceEquals(Owner.Attributes, this) || Owner.OnPingDocument() == null) { HideNativeControls(); UnhookCanvas(); return; }
                // A canvas showing another document only hides the controls. The subscription is
                // kept for when this document returns.
                if (!ReferenceEquals(canvas.Document, Owner.OnPingDocument())) { HideNativeControls(); return; }
                // Any exception is swallowed so a failure here cannot break the canvas paint.
                PaintComponent(canvas, canvas.Graphics);
            }
            catch { }
        }

        /// <summary>
        /// Draws the capsule, parameter names and logo, then the panel. The thread and composer are
        /// drawn with GDI+ only when the matching native control did not become visible during this
        /// call.
        /// </summary>
        private void PaintComponent(GH_Canvas canvas, Graphics graphics)
        {
            // The capsule colour follows the owner's runtime message level: error, then warning,
            // else normal.
            var palette = GH_Palette.Normal;
            if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
                palette = GH_Palette.Error;
            else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
                palette = GH_Palette.Warning;

            // Grips are added at the parameter positions already set by Layout, including the
            // shifted outputs.
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, palette))
            {
                foreach (var input in Owner.Params.Input)
                    capsule.AddInputGrip(input.Attributes.InputGrip.Y);
                foreach (var output in Owner.Params.Output)
                    capsule.AddOutputGrip(output.Attributes.OutputGrip.Y);
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }

            // Names and logo are drawn here because base rendering is skipped for the Objects
            // channel.
            DrawParameterNames(graphics);
            DrawComponentLogo(graphics);

            // Smoothing, text hint and clip are saved and restored in finally, because the canvas
            // keeps using this Graphics after the event.
            var oldMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var oldText = graphics.TextRenderingHint;
            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            var oldClip = graphics.Clip;
            try
            {
                float zoom = canvas?.Viewport.Zoom ?? 1f;
                // A change above 0.004 counts as a zoom change, but only once a previous zoom
                // exists. Example: going from 1.0 to 1.2 sets the flag, hides both controls and
                // arms the repaint timer.
                zoomChanged = lastZoom >= 0f && Math.Abs(zoom - lastZoom) > 0.004f;
                lastZoom = zoom;
                if (zoomChanged)
                {
                    // Native controls are repositioned on the following repaint;
                    // never leave them visible at the old scale.
                    if (historyPanel != null) historyPanel.Visible = false;
                    if (inputControl != null) inputControl.Visible = false;
                    ScheduleRepaint();
                }
                using (var fill = new SolidBrush(PanelBackground))
                    graphics.FillRectangle(fill, panelRect);
                using (var border = new Pen(PanelBorder, 1f))
                    graphics.DrawRectangle(border, Rectangle.Round(panelRect));

                // Placed before the visibility test below: this call decides whether the native
                // panel shows during this paint.
                UpdateHistoryPanel(canvas);

                if (historyPanel == null || !historyPanel.Visible)
                {
                    // The clip keeps bubbles that are partly scrolled out from spilling over the
                    // panel.
                    graphics.SetClip(historyRect);
                    // Entry tops are accumulated from the scrolled top exactly as ClickHistory
                    // does, so hits match what is drawn.
                    float top = historyRect.Top - scrollOffset;
                    for (int i = 0; i < entryLayouts.Count; i++)
                    {
                        var item = entryLayouts[i];
                        float height = item.Height;
                        // Entries more than 2 units outside the view are skipped but still advance
                        // the running top.
                        if (top + height >= historyRect.Top - 2f && top <= historyRect.Bottom + 2f)
                            DrawEntry(graphics, item, i, top);
                        top += height + EntrySpacing(item.Entry.Role);
                    }
                    graphics.Clip = oldClip;

                    // With no entries, a centred string-table hint is drawn in the empty history.
                    if (entryLayouts.Count == 0)
                        DrawText(graphics, StringTable.TextValue244(), historyRect, HintFont, PlaceholderText, StringAlignment.Center);

                    // The scroll bar is drawn only when content overflows. The tray and thumb are
                    // narrowed by 2 on each side into pill shapes.
                    if (maxScroll > 0f)
                    {
                        var tray = RectangleF.Inflate(scrollTrackRect, -2f, 0f);
                        var thumb = RectangleF.Inflate(scrollThumbRect, -2f, 0f);
                        using (var path = RoundedRect(tray, tray.Width / 2f))
                        using (var fill = new SolidBrush(Color.FromArgb(28, 60, 66, 74)))
                            graphics.FillPath(fill, path);
                        using (var path = RoundedRect(thumb, thumb.Width / 2f))
                        using (var fill = new SolidBrush(Color.FromArgb(154, 161, 169)))
                            graphics.FillPath(fill, path);
                        DrawScrollArrow(graphics, scrollUpRect, true);
                        DrawScrollArrow(graphics, scrollDownRect, false);
                    }
                }

                DrawAttachments(graphics);
                // The input control is placed before the check below, for the same reason as the
                // history panel.
                UpdateInputControl(canvas);

                if (inputControl == null || !inputControl.Visible)
                {
                    using (var path = RoundedRect(composerRect, 6f))
                    using (var fill = new SolidBrush(ComposerBackground))
                        graphics.FillPath(fill, path);
                    // While busy, the owner's busy label replaces the placeholder, with a
                    // string-table default when that label is null.
                    string label = chatOwner.ChatBusy ? chatOwner.ChatBusyLabel ?? StringTable.TextValue246() : StringTable.TextValue245();
                    DrawText(graphics, label, new RectangleF(composerRect.X + 7f, composerRect.Y, composerRect.Width - 24f, composerRect.Height), LabelFont, PlaceholderText, StringAlignment.Near);

                    // The send icon is hidden while busy, matching the rule that no new message is
                    // accepted then.
                    if (!chatOwner.ChatBusy)
                        DrawSendIcon(graphics, composerRect);
                    // The footer is right-aligned in an 11 unit band at the bottom of the
                    // composer.
                    string footer = chatOwner.ChatFooter;
                    if (!string.IsNullOrEmpty(footer))
                        DrawText(graphics, footer, new RectangleF(composerRect.X + 7f, composerRect.Bottom - 12f, composerRect.Width - 22f, 11f), HintFont, MutedText, StringAlignment.Far);
                }
            }
            finally
            {
                graphics.Clip = oldClip;
                oldClip.Dispose();
                graphics.SmoothingMode = oldMode;
                graphics.TextRenderingHint = oldText;
            }
        }

        /// <summary>
        /// The logo is copied into a cached bitmap on first use. Load failures, or a null bitmap,
        /// leave the body without a logo.
        /// </summary>
        private void DrawComponentLogo(Graphics graphics)
        {
            try
            {
                if (componentLogo == null)
                {
                    var bitmap = ResourceBitmaps.LoadBitmap(StringTable.TextValue247());
                    if (bitmap == null) return;
                    componentLogo = new Bitmap(bitmap);
                }
                // A 24×24 square centred in the component body.
                var target = new RectangleF(componentRect.X + componentRect.Width / 2f - 12f, componentRect.Y + componentRect.Height / 2f - 12f, 24f, 24f);
                graphics.DrawImage(componentLogo, target);
            }
            catch { }
        }

        /// <summary>
        /// Draws input names left-aligned and output names right-aligned in 80×14 boxes centred on
        /// each grip. Long names are cut with an ellipsis rather than wrapped.
        /// </summary>
        private void DrawParameterNames(Graphics graphics)
        {
            var font = GH_FontServer.StandardAdjusted;
            using (var left = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            using (var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            {
                foreach (var input in Owner.Params.Input)
                    graphics.DrawString(input.NickName, font, Brushes.Black, new RectangleF(componentRect.Left + 5f, input.Attributes.InputGrip.Y - 7f, 80f, 14f), left);
                foreach (var output in Owner.Params.Output)
                    graphics.DrawString(output.NickName, font, Brushes.Black, new RectangleF(componentRect.Right - 85f, output.Attributes.OutputGrip.Y - 7f, 80f, 14f), right);
            }
        }

        /// <summary>
        /// Paints one cached entry at a given top in canvas coordinates. System lines are centred,
        /// Thinking lines sit at the left without a bubble, and user and assistant entries get
        /// bubbles.
        /// </summary>
        private void DrawEntry(Graphics graphics, EntryLayout layout, int index, float top)
        {
            float line = layout.LineHeight;
            if (layout.Entry.Role == ChatRole.System)
            {
                float y = top;
                // The marker is prefixed to every line in the same font, so it
                // shares the baseline of the text.
                foreach (var original in layout.Lines)
                {
                    var prefixed = new List<StyledRun>();
                    prefixed.Add(new StyledRun { Text = StringTable.TextValue248(), Font = ItalicFonts.Regular });
                    prefixed.AddRange(original);
                    // Each prefixed line is centred on its own measured width, so lines of
                    // different length all centre.
                    DrawRuns(graphics, prefixed, historyRect.X + (historyRect.Width - MeasureLine(prefixed)) / 2f, y, MutedText);
                    y += line;
                }
                return;
            }
            if (layout.Entry.Role == ChatRole.Thinking)
            {
                float y = top;
                foreach (var lineRuns in layout.Lines)
                {
                    DrawRuns(graphics, lineRuns, historyRect.X, y, PlaceholderText);
                    y += line;
                }
                return;
            }
            bool user = layout.Entry.Role == ChatRole.User;
            // The bubble fits the widest line plus 6 padding on each side and 2 slack, or the
            // image plus 12, whichever is wider. It is capped at the history width. Example:
            // MaxWidth 200 with no image gives 214.
            float wanted = Math.Max(layout.MaxWidth + 12f + 2f, layout.ImageWidth + 12f);
            float width = Math.Min(historyRect.Width, wanted);
            // User bubbles hug the right edge and others the left.
            float x = user ? historyRect.Right - width : historyRect.X;
            var bubble = new RectangleF(x, top, width, layout.Height);
            using (var path = RoundedRect(bubble, 5f))
            using (var fill = new SolidBrush(user ? UserBubble : AssistantBubble))
                graphics.FillPath(fill, path);
            // The outline marks the entry last clicked through ClickHistory.
            if (index == selectedEntry)
            {
                using (var outline = new Pen(SelectionOutline, 1.2f))
                using (var path = RoundedRect(bubble, 5f))
                    graphics.DrawPath(outline, path);
            }
            float textY = top + 6f;
            // The image is drawn first, at the bubble's inner corner on the bubble's own side, and
            // the text starts 4 units below it.
            if (layout.ImageHeight > 0f && layout.Entry.Image != null)
            {
                float imageX = user ? bubble.Right - 6f - layout.ImageWidth : bubble.X + 6f;
                var rect = new RectangleF(imageX, top + 6f, layout.ImageWidth, layout.ImageHeight);
                try
                {
                    var mode = graphics.InterpolationMode;
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(layout.Entry.Image, rect);
                    // The interpolation mode is restored so later drawing on the shared Graphics
                    // is unaffected. A failed draw is swallowed, and the text still follows the
                    // reserved image space.
                    graphics.InterpolationMode = mode;
                }
                catch { }
                textY = rect.Bottom + 4f;
            }
            foreach (var runs in layout.Lines)
            {
                DrawRuns(graphics, runs, bubble.X + 6f, textY, BodyText);
                textY += line;
            }
        }

        /// <summary>
        /// Hit areas are tested in priority order: attachment remove buttons, composer, arrow
        /// buttons, thumb, track, then the history itself. The first match handles the click.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && chatOwner != null)
            {
                PointF location = e.CanvasLocation;
                // Remove-button rects come from the last DrawAttachments call, so they match what
                // was last painted.
                for (int i = 0; i < attachmentHitRects.Count; i++)
                {
                    if (attachmentHitRects[i].Item1.Contains(location))
                    {
                        chatOwner.ChatRemoveAttachment(attachmentHitRects[i].Item2);
                        return GH_ObjectResponse.Handled;
                    }
                }
                if (composerRect.Contains(location))
                {
                    // If the native input is showing, it gets focus. Otherwise a modal edit box
                    // collects the message.
                    if (inputControl != null && inputControl.Visible)
                        inputControl.FocusInput();
                    else
                        PromptForMessage();
                    return GH_ObjectResponse.Handled;
                }
                // Scroll bar parts are live only while content overflows. Otherwise their rects
                // are not tested at all.
                if (maxScroll > 0f)
                {
                    if (scrollUpRect.Contains(location))
                    {
                        // Arrow buttons scroll by a fixed 40 units.
                        ScrollBy(-40f);
                        return GH_ObjectResponse.Handled;
                    }
                    if (scrollDownRect.Contains(location))
                    {
                        ScrollBy(40f);
                        return GH_ObjectResponse.Handled;
                    }
                    // Capture keeps move and up events coming to these attributes while the thumb
                    // is dragged outside the panel.
                    if (scrollThumbRect.Contains(location))
                    {
                        draggingThumb = true;
                        dragStartY = location.Y;
                        dragStartOffset = scrollOffset;
                        return GH_ObjectResponse.Capture;
                    }
                    if (scrollTrackRect.Contains(location))
                    {
                        // A click on the track pages by one view height toward the click point.
                        ScrollBy(location.Y < scrollThumbRect.Y ? -historyRect.Height : historyRect.Height);
                        return GH_ObjectResponse.Handled;
                    }
                }
                if (historyRect.Contains(location))
                {
                    // A press on the thread starts a drag scroll. A release without much movement
                    // becomes a click in RespondToMouseUp.
                    draggingHistory = true;
                    dragStartY = location.Y;
                    dragStartOffset = scrollOffset;
                    return GH_ObjectResponse.Capture;
                }
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (draggingThumb)
            {
                // Pointer travel maps to scroll through the free track length. Example: track span
                // 165 and maxScroll 750 means moving 33 units scrolls 33/165·750 = 150.
                float span = scrollTrackRect.Height - scrollThumbRect.Height;
                if (span > 0f)
                    scrollOffset = Clamp(dragStartOffset + (e.CanvasLocation.Y - dragStartY) / span * maxScroll, 0f, maxScroll);
                // ExpireLayout makes Layout run again, which recomputes the thumb position from
                // the new offset.
                ExpireLayout();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
            if (draggingHistory)
            {
                // Subtracting the delta makes the content follow the pointer: dragging down
                // reveals earlier messages.
                scrollOffset = Clamp(dragStartOffset - (e.CanvasLocation.Y - dragStartY), 0f, maxScroll);
                ExpireLayout();
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (draggingThumb)
            {
                draggingThumb = false;
                return GH_ObjectResponse.Release;
            }
            if (draggingHistory)
            {
                draggingHistory = false;
                // Vertical movement under 3 units counts as a click on an entry, not a scroll.
                if (Math.Abs(e.CanvasLocation.Y - dragStartY) < 3f)
                    ClickHistory(e.CanvasLocation, sender);
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Finds the entry under a canvas point using the same running top as painting. Points in
        /// the gaps between entries match nothing.
        /// </summary>
        private void ClickHistory(PointF location, GH_Canvas canvas)
        {
            float top = historyRect.Top - scrollOffset;
            for (int i = 0; i < entryLayouts.Count; i++)
            {
                var item = entryLayouts[i];
                if (location.Y >= top && location.Y <= top + item.Height)
                {
                    // Clicking a collapsible Thinking entry flips its expanded state instead of
                    // selecting it.
                    if (item.Entry.Role == ChatRole.Thinking && item.Entry.Collapsible)
                    {
                        item.Entry.Expanded = !item.Entry.Expanded;
                        // The layout cache is keyed on entry count only, which does not change on
                        // a toggle, so it is forced stale to re-wrap the longer or shorter text.
                        layoutEntryCount = -1;
                        ExpireLayout();
                        canvas.Invalidate();
                        return;
                    }
                    try
                    {
                        // Other entries copy their raw text to the clipboard. Clipboard failures
                        // are swallowed, and the entry is still selected.
                        if (!string.IsNullOrEmpty(item.Entry.Text))
                            Clipboard.SetText(item.Entry.Text);
                    }
                    catch { }
                    selectedEntry = i;
                    canvas.Invalidate();
                    return;
                }
                top += item.Height + EntrySpacing(item.Entry.Role);
            }
        }

        /// <summary>
        /// The offset is clamped to [0, maxScroll], then the layout is expired so the thumb
        /// follows, and the canvas is redrawn.
        /// </summary>
        private void ScrollBy(float delta)
        {
            scrollOffset = Clamp(scrollOffset + delta, 0f, maxScroll);
            ExpireLayout();
            Instances.RedrawCanvas();
        }

        /// <summary>
        /// Shows and places the native input only when a canvas exists and the owner is unlocked,
        /// not busy, at zoom 0.5 or more, and not mid-zoom. In every other case it is hidden, and
        /// PaintComponent draws the composer instead.
        /// </summary>
        private void UpdateInputControl(GH_Canvas canvas)
        {
            float zoom = canvas?.Viewport.Zoom ?? 1f;
            bool show = canvas != null && !Owner.Locked && chatOwner != null && !chatOwner.ChatBusy && zoom >= 0.5f && !zoomChanged;
            if (!show)
            {
                if (inputControl != null)
                    inputControl.Visible = false;
                return;
            }
            // A control that has faulted is torn down here and rebuilt just below.
            if (inputControl != null && inputControl.IsFaulted)
                RemoveInputControl();
            try
            {
                if (inputControl == null)
                {
                    inputControl = new ChatInputControl();
                    inputControl.Submitted += OnSubmit;
                    inputControl.FilesDropped += OnFilesDropped;
                    inputControl.ImagePasted += OnImagePasted;
                }
                // The control must be a child of the canvas being painted. It is moved off any
                // previous parent first.
                if (inputControl.Parent != canvas)
                {
                    try { inputControl.Parent?.Controls.Remove(inputControl); } catch { }
                    canvas.Controls.Add(inputControl);
                }
                // Scale is applied before placement, because ApplyScale changes the line height
                // and padding that decide the control's height.
                inputControl.ApplyScale(zoom, TextSize);
                // The composer's bottom-left corner is projected to canvas control coordinates.
                // The input is anchored at its bottom and grows upward as lines are added.
                PointF corner = canvas.Viewport.ProjectPoint(new PointF(composerRect.Left, composerRect.Bottom));
                // The width scales with zoom and has a floor of 60 pixels. Example: a 344 unit
                // composer at zoom 0.8 gives 275.
                int width = Math.Max(60, (int)(composerRect.Width * zoom));
                inputControl.PlaceAt((int)Math.Round(corner.X), (int)Math.Round(corner.Y), width);
                inputControl.SetHint(chatOwner.ChatFooter);
                if (!inputControl.Visible)
                    inputControl.Visible = true;
            }
            catch
            {
                if (inputControl != null)
                    inputControl.Visible = false;
            }
        }

        /// <summary>
        /// Full teardown of native resources: unhooks the canvas, stops and disposes the timer,
        /// removes and disposes the input control and the history panel. The fields are nulled
        /// before disposal, so later paints create fresh objects.
        /// </summary>
        public void RemoveInputControl()
        {
            UnhookCanvas();
            if (repaintTimer != null)
            {
                try
                {
                    repaintTimer.Stop();
                    repaintTimer.Dispose();
                }
                catch { }
                repaintTimer = null;
            }
            if (inputControl != null)
            {
                var control = inputControl;
                inputControl = null;
                try
                {
                    control.Parent?.Controls.Remove(control);
                    control.Dispose();
                }
                catch { }
            }
            RemoveHistoryPanel();
        }

        /// <summary>
        /// Detaches and disposes the history panel. Clearing the field first means a failure during
        /// disposal still leaves no stale reference.
        /// </summary>
        private void RemoveHistoryPanel()
        {
            if (historyPanel == null) return;
            var panel = historyPanel;
            historyPanel = null;
            try
            {
                panel.Parent?.Controls.Remove(panel);
                panel.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Like UpdateInputControl, but the panel also needs at least one entry, and being busy
        /// does not hide it. An empty thread falls back to the painted hint.
        /// </summary>
        private void UpdateHistoryPanel(GH_Canvas canvas)
        {
            float zoom = canvas?.Viewport.Zoom ?? 1f;
            bool show = canvas != null && !Owner.Locked && chatOwner != null && chatOwner.ChatEntries.Count > 0 && zoom >= 0.5f && !zoomChanged;
            if (!show)
            {
                if (historyPanel != null)
                    historyPanel.Visible = false;
                return;
            }
            if (historyPanel != null && historyPanel.IsFaulted)
                RemoveHistoryPanel();
            try
            {
                if (historyPanel == null)
                    historyPanel = new ChatHistoryPanel();
                if (historyPanel.Parent != canvas)
                {
                    try { historyPanel.Parent?.Controls.Remove(historyPanel); } catch { }
                    canvas.Controls.Add(historyPanel);
                }
                historyPanel.ApplyScale(zoom, TextSize);
                PointF corner = canvas.Viewport.ProjectPoint(new PointF(historyRect.Left, historyRect.Top));
                // The width spans from the history's left edge to the panel's inner right edge,
                // covering the scroll bar column, because the panel draws its own scroll bar. The
                // height has a floor of 40 pixels.
                int width = Math.Max(60, (int)((panelRect.Right - SideInset - historyRect.Left) * zoom));
                int height = Math.Max(40, (int)(historyRect.Height * zoom));
                historyPanel.PlaceAt((int)Math.Round(corner.X), (int)Math.Round(corner.Y), width, height);
                // Placement happens before entries are set, so a width reset made by PlaceAt is
                // rebuilt from these entries in the same paint.
                historyPanel.SetEntries(chatOwner.ChatEntries);
                if (!historyPanel.Visible)
                    historyPanel.Visible = true;
            }
            catch
            {
                if (historyPanel != null)
                    historyPanel.Visible = false;
            }
        }

        /// <summary>
        /// Fallback entry through a modal dialog, used when the native input is not visible. Blank
        /// or cancelled input is dropped, and the text is trimmed before submission.
        /// </summary>
        private void PromptForMessage()
        {
            if (chatOwner == null || chatOwner.ChatBusy) return;
            try
            {
                if (Dialogs.ShowEditBox(StringTable.TextValue249(), StringTable.TextValue250(), StringTable.TextValue62(), true, out string text) && !string.IsNullOrWhiteSpace(text))
                    chatOwner.ChatSubmit(text.Trim());
            }
            catch { }
        }

        /// <summary>
        /// Returns a new bitmap copied from the resource, or null if loading fails or returns
        /// nothing.
        /// </summary>
        internal static Bitmap LoadLogo()
        {
            try
            {
                var bitmap = ResourceBitmaps.LoadBitmap(StringTable.TextValue0());
                return bitmap == null ? null : new Bitmap(bitmap);
            }
            catch
            {
                return null;
            }
        }

        private static void DrawSendIcon(Graphics graphics, RectangleF composer)
        {
            if (SendIcon == null) return;
            try
            {
                // The icon is at most 16 units, and smaller when the composer is under 20 high. It
                // sits in the bottom-right corner.
                float size = Math.Min(16f, composer.Height - 4f);
                var target = new RectangleF(composer.Right - size - 3f, composer.Bottom - size - 2f, size, size);
                var mode = graphics.InterpolationMode;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(SendIcon, target);
                graphics.InterpolationMode = mode;
            }
            catch { }
        }

        /// <summary>
        /// An entry counts as code only if its text contains the first string-table marker and also
        /// at least one of four others. Null text is never code.
        /// </summary>
        private static bool LooksLikeCode(string text)
        {
            return text != null && text.Contains(StringTable.TextValue251())
                && (text.Contains(StringTable.TextValue252()) || text.Contains(StringTable.TextValue253()) || text.Contains(StringTable.TextValue254()) || text.Contains(StringTable.TextValue255()));
        }

        /// <summary>
        /// Generic typographic format drops GDI+ padding, and MeasureTrailingSpaces makes spaces
        /// count. Space runs are measured on their own, so without this flag they would measure as
        /// zero width.
        /// </summary>
        private static StringFormat CreateTypographicFormat()
        {
            var format = new StringFormat(StringFormat.GenericTypographic);
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            return format;
        }

        /// <summary>
        /// Measured with an unbounded layout width so the text never wraps. Null or empty text
        /// measures 0.
        /// </summary>
        private static float MeasureWidth(string text, Font font) { return !string.IsNullOrEmpty(text) ? MeasureGraphics.MeasureString(text, font, int.MaxValue, TypographicFormat).Width : 0f; }

        private static float MeasureLine(List<StyledRun> runs) { return runs.Sum(run => MeasureWidth(run.Text, run.Font)); }

        /// <summary>
        /// Greedy word wrap over styled runs. Spaces and words become separate runs in the run's
        /// font, a newline ends a line, and a word longer than the whole width is split by
        /// characters. A final line is always added, so empty input yields one empty line and a
        /// trailing newline yields an empty last line.
        /// </summary>
        private static List<List<StyledRun>> WrapRuns(List<MarkupRun> runs, FontSet fonts, float maxWidth)
        {
            var lines = new List<List<StyledRun>>();
            var current = new List<StyledRun>();
            float width = 0f;
            // finish closes the current line and resets the running width. add appends a run and
            // grows the width by its measured size.
            void finish() { lines.Add(current); current = new List<StyledRun>(); width = 0f; }
            void add(string t, Font font)
            {
                current.Add(new StyledRun { Text = t, Font = font });
                width += MeasureWidth(t, font);
            }
            foreach (var run in runs)
            {
                var font = fonts.GetFontFor(run);
                // Each run's text first goes through a string-table substitution before it is
                // scanned.
                string text = (run.Text ?? string.Empty).Replace(StringTable.TextValue256(), StringTable.TextValue62());
                for (int i = 0; i < text.Length;)
                {
                    if (text[i] == '\n') { finish(); i++; continue; }
                    if (text[i] == ' ')
                    {
                        int j = i;
                        while (j < text.Length && text[j] == ' ') j++;
                        // Spaces at the start of a line are dropped. Spaces after a word are kept
                        // as a run and count toward the width.
                        if (width > 0f) add(text.Substring(i, j - i), font);
                        i = j;
                        continue;
                    }

                    int k = i;
                    while (k < text.Length && text[k] != ' ' && text[k] != '\n') k++;
                    string word = text.Substring(i, k - i);
                    i = k;
                    float wordWidth = MeasureWidth(word, font);
                    // A word that would overflow a non-empty line starts a new one. Example:
                    // maxWidth 100, current width 70 and a 40 wide word gives a new line.
                    if (width > 0f && width + wordWidth > maxWidth) finish();
                    // The split test uses the whole word's width, so this path runs even when the
                    // word lands on a fresh line.
                    if (wordWidth > maxWidth)
                    {
                        var part = new StringBuilder();
                        foreach (char ch in word)
                        {
                            // Characters are added until the next one would overflow, then the
                            // piece so far becomes its own line. Each line holds at least one
                            // character, so progress is guaranteed even when one glyph is wider
                            // than the line.
                            if (part.Length > 0 && width + MeasureWidth(part.ToString() + ch, font) > maxWidth)
                            {
                                add(part.ToString(), font);
                                finish();
                                part.Clear();
                            }
                            part.Append(ch);
                        }
                        if (part.Length > 0) add(part.ToString(), font);
                    }
                    else add(word, font);
                }
            }
            lines.Add(current);
            return lines;
        }

        /// <summary>
        /// Draws runs left to right, advancing by the same typographic measure used for wrapping,
        /// so drawn widths match the layout widths.
        /// </summary>
        private static void DrawRuns(Graphics graphics, List<StyledRun> runs, float x, float y, Color color)
        {
            using (var brush = new SolidBrush(color))
                foreach (var run in runs)
                {
                    if (!string.IsNullOrEmpty(run.Text))
                        graphics.DrawString(run.Text, run.Font, brush, x, y, TypographicFormat);
                    x += MeasureWidth(run.Text, run.Font);
                }
        }

        /// <summary>
        /// Draws pending attachments in a row inside the strip and records a remove hit area for
        /// each one drawn. Items that do not fit are not drawn.
        /// </summary>
        private void DrawAttachments(Graphics graphics)
        {
            // Clearing first means remove hit areas from an earlier paint cannot survive once the
            // strip is empty.
            attachmentHitRects.Clear();
            var source = chatOwner?.ChatPendingAttachments;
            if (source == null || source.Count == 0 || attachmentRect.Height <= 0f) return;
            var oldClip = graphics.Clip;
            graphics.SetClip(attachmentRect);
            float x = attachmentRect.X, y = attachmentRect.Y;
            // Thumbnails for pasted images, chips for file attachments.
            float h = Math.Max(0f, attachmentRect.Height - 8f);
            for (int i = 0; i < source.Count; i++)
            {
                var image = chatOwner?.ChatPendingThumbnail(i);
                if (image != null && h >= 20f)
                {
                    // The aspect ratio falls back to 1.4 for degenerate images. The width is kept
                    // between 24 and 170. Example: 1920×1080 at height 56 gives 56·1.778 ≈ 99.6.
                    float aspect = image.Width > 0 && image.Height > 0 ? (float)image.Width / image.Height : 1.4f;
                    float width = Math.Max(24f, Math.Min(h * aspect, 170f));
                    var cell = new RectangleF(x, y, width, h);
                    // The first cell is always drawn even if it overflows. Later cells stop the
                    // loop once they pass the right edge.
                    if (cell.Right > attachmentRect.Right && x > attachmentRect.X) break;
                    using (var path = RoundedRect(cell, 6f))
                    {
                        // The image is clipped to the rounded cell. The graphics state is saved
                        // and restored so the strip clip remains for the following items.
                        var state = graphics.Save();
                        graphics.SetClip(path, CombineMode.Intersect);
                        graphics.DrawImage(image, cell);
                        graphics.Restore(state);
                        using (var pen = new Pen(Color.FromArgb(136, 142, 150), 1f)) graphics.DrawPath(pen, path);
                    }
                    // A 15 unit dark circle with a white cross in the cell's top-right corner. Its
                    // hit area is inflated by 3 on each side to 21×21.
                    var remove = new RectangleF(cell.Right - 15f - 3f, cell.Top + 3f, 15f, 15f);
                    using (var back = new SolidBrush(Color.FromArgb(190, 0, 0, 0))) graphics.FillEllipse(back, remove);
                    float cx = remove.X + remove.Width / 2f, cy = remove.Y + remove.Height / 2f, r = 3f;
                    using (var pen = new Pen(Color.White, 1.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        graphics.DrawLine(pen, cx - r, cy - r, cx + r, cy + r);
                        graphics.DrawLine(pen, cx - r, cy + r, cx + r, cy - r);
                    }
                    attachmentHitRects.Add((RectangleF.Inflate(remove, 3f, 3f), i));
                    x += width + 6f;
                }
                else
                {
                    // Items without a thumbnail become chips labelled with their name, or with
                    // string-table text when the name is null.
                    string name = source[i] ?? StringTable.TextValue257();
                    float textWidth = Math.Min(160f, MeasureGraphics.MeasureString(name, LabelFont).Width);
                    // Chip width is 9 for the glyph, the label width capped at 160, and 12 + 12
                    // for the remove cross and margin.
                    float width = 9f + textWidth + 12f + 12f;
                    if (x + width > attachmentRect.Right && x > attachmentRect.X) break;
                    float cy = y + (h - ChipHeight) / 2f;
                    var cell = new RectangleF(x, cy, width, ChipHeight);
                    using (var path = RoundedRect(cell, 8f)) using (var fill = new SolidBrush(Color.FromArgb(225, 228, 232))) graphics.FillPath(fill, path);
                    float clipX = cell.X + 6f, clipY = cell.Y + 8f;
                    using (var pen = new Pen(MutedText, 1.2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // A small glyph built from two lines and two arcs, drawn left of the chip
                        // label.
                        graphics.DrawLine(pen, clipX + 2f, clipY - 4f, clipX + 2f, clipY + 3f);
                        graphics.DrawLine(pen, clipX + 5f, clipY - 4f, clipX + 5f, clipY + 1f);
                        graphics.DrawArc(pen, clipX, clipY - 4f, 5f, 5f, 180f, 180f);
                        graphics.DrawArc(pen, clipX + 2f, clipY - 1f, 3f, 5f, 0f, 180f);
                    }
                    DrawText(graphics, name, new RectangleF(cell.X + 6f + 9f, cell.Y, textWidth + 1f, ChipHeight), LabelFont, MutedText, StringAlignment.Near);
                    // A 12 unit column at the chip's right end holds the cross. As with
                    // thumbnails, its hit area is inflated by 3.
                    var remove = new RectangleF(cell.Right - 12f - 3f, cell.Y, 12f, ChipHeight);
                    float cx = remove.X + remove.Width / 2f, cy2 = remove.Y + remove.Height / 2f, r = 2.6f;
                    using (var pen = new Pen(Color.FromArgb(136, 142, 150), 1.3f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        graphics.DrawLine(pen, cx - r, cy2 - r, cx + r, cy2 + r);
                        graphics.DrawLine(pen, cx - r, cy2 + r, cx + r, cy2 - r);
                    }
                    attachmentHitRects.Add((RectangleF.Inflate(remove, 3f, 3f), i));
                    x += width + 4f;
                }
            }
            graphics.Clip = oldClip;
        }

        /// <summary>
        /// Draws one line of text, top-aligned horizontally as requested, cut with an ellipsis
        /// rather than wrapped.
        /// </summary>
        private static void DrawText(Graphics graphics, string text, RectangleF rect, Font font, Color color, StringAlignment alignment)
        {
            using (var brush = new SolidBrush(color))
            using (var format = new StringFormat { Alignment = alignment, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                graphics.DrawString(text, font, brush, rect, format);
        }

        /// <summary>
        /// Draws a small chevron centred in the button, pointing up or down.
        /// </summary>
        private static void DrawScrollArrow(Graphics graphics, RectangleF rect, bool up)
        {
            float x = rect.X + rect.Width / 2f, y = rect.Y + rect.Height / 2f, d = 2.6f;
            using (var pen = new Pen(Color.FromArgb(154, 161, 169), 1.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                if (up) { graphics.DrawLine(pen, x - d, y + d / 2f, x, y - d / 2f); graphics.DrawLine(pen, x, y - d / 2f, x + d, y + d / 2f); }
                else { graphics.DrawLine(pen, x - d, y - d / 2f, x, y + d / 2f); graphics.DrawLine(pen, x, y + d / 2f, x + d, y - d / 2f); }
            }
        }

        /// <summary>
        /// Closed path with quarter arcs of diameter 2·radius at each corner.
        /// </summary>
        private static GraphicsPath RoundedRect(RectangleF rect, float radius)
        {
            float d = radius * 2f;
            var p = new GraphicsPath();
            p.AddArc(rect.X, rect.Y, d, d, 180f, 90f); p.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
            p.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f); p.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
            p.CloseFigure(); return p;
        }

        /// <summary>
        /// Returns min when value is below it, max when above, otherwise the value. min must not
        /// exceed max.
        /// </summary>
        private static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }

        /// <summary>
        /// One-shot: stops itself, then forgets the last zoom so the next paint does not count as a
        /// zoom change. Both native controls can then reappear at the settled scale.
        /// </summary>
        private void OnRepaintTimerTick(object sender, EventArgs e)
        {
            repaintTimer.Stop();
            lastZoom = -1f;
            try { hookedCanvas?.Invalidate(); } catch { }
        }

        /// <summary>
        /// Whitespace-only text is ignored, and other text is trimmed before it reaches the owner.
        /// </summary>
        private void OnSubmit(string text) { if (!string.IsNullOrWhiteSpace(text)) chatOwner.ChatSubmit(text.Trim()); }

        private void OnFilesDropped(string[] paths) { chatOwner.ChatAttachFiles(paths); }

        private void OnImagePasted(Image image) { chatOwner.ChatAttachImage(image); }

        /// <summary>
        /// A delegate with a ref parameter, needed because Action cannot pass the message by
        /// reference to base.WndProc.
        /// </summary>
        private delegate void WndProcCallback(ref Message m);

        /// <summary>
        /// Four fonts of one size and base style. GetFontFor picks the variant for a markup run's
        /// bold and italic flags.
        /// </summary>
        private sealed class FontSet
        {
            public Font Regular, Bold, Italic, BoldItalic;

            public Font GetFontFor(MarkupRun run)
            {
                return run.Bold ? run.Italic ? BoldItalic : Bold : run.Italic ? Italic : Regular;
            }
        }

        /// <summary>
        /// One drawable span: text and the font it is measured and drawn with.
        /// </summary>
        private struct StyledRun { public string Text; public Font Font; }

        /// <summary>
        /// Cached layout of one entry in canvas units. Height covers text plus any image, and
        /// LineHeight is the step between drawn lines.
        /// </summary>
        private sealed class EntryLayout
        {
            public ChatEntry Entry;
            public List<List<StyledRun>> Lines;
            public float Height;
            public float LineHeight;
            public float MaxWidth;
            public float ImageWidth;
            public float ImageHeight;
        }

        /// <summary>
        /// Native composer: a rounded panel holding a multiline TextBox, a placeholder label over
        /// it, a hint label docked at the bottom and a send picture box. It is sized from its
        /// bottom edge, growing from one to three text lines, and draws its own scroll bar when the
        /// text is longer. Failures in handlers set IsFaulted so the attributes rebuild it.
        /// </summary>
        private sealed class ChatInputControl : Panel
        {
            /// <summary>
            /// The box never grows past this many lines; longer text scrolls within it.
            /// </summary>
            private const int MaxLines = 3;
            /// <summary>
            /// Win32 edit control messages (EM_GETFIRSTVISIBLELINE and EM_LINESCROLL) and WM_PAINT,
            /// used through SendMessage and in SafeWndProc.
            /// </summary>
            private const int EmGetFirstVisibleLine = 0xCE;
            private const int EmLineScroll = 0xB6;
            private const int WmPaint = 0x0F;

            private readonly TextBox textBox;
            private readonly PictureBox sendButton;
            private readonly Label placeholder;
            private readonly Label hintLabel;
            private int hintHeight;
            private readonly Bitmap sendImage;
            private int lineHeight;
            /// <summary>
            /// Left and width in parent coordinates from the last PlaceAt. UpdatePlacement does
            /// nothing while width is zero or less.
            /// </summary>
            private int left, width;
            /// <summary>
            /// Parent-coordinate y of the control's bottom edge. The height is subtracted from it,
            /// so growth goes upward.
            /// </summary>
            public int InputBottom;
            private bool draggingThumb;
            private int dragStartY, dragStartLine;
            public Action<string[]> FilesDropped;
            public Action<Image> ImagePasted;
            private string hint = string.Empty;
            /// <summary>
            /// Every font created at any scale is kept here and disposed with the control, because
            /// controls may still hold earlier ones.
            /// </summary>
            private readonly List<Font> fonts = new List<Font>();
            private int scrollBarWidth = 20;
            private int iconWidth = 16, iconHeight = 14;
            /// <summary>
            /// Last applied scale and text size. ApplyScale ignores calls within 0.004 and 0.01 of
            /// these.
            /// </summary>
            private float appliedScale = -1f;
            private float appliedTextSize = DefaultTextSize;

            private static readonly Color Background = Color.FromArgb(234, 236, 239);
            private static readonly Color HintColor = Color.FromArgb(154, 160, 166);
            private static readonly Color ThumbColor = Color.FromArgb(154, 161, 169);
            private static readonly Color TrackColor = Color.FromArgb(28, 60, 66, 74);

            /// <summary>
            /// Raised by Submit with the trimmed text. The attributes subscribe OnSubmit.
            /// </summary>
            public event Action<string> Submitted;

            /// <summary>
            /// Set once any guarded action throws. It is never cleared; the attributes replace the
            /// whole control instead.
            /// </summary>
            public bool IsFaulted { get; private set; }

            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

            [DllImport("user32.dll", EntryPoint = "ValidateRect")]
            private static extern bool ValidateRect(IntPtr hWnd, IntPtr rect);

            /// <summary>
            /// Builds the child controls at DefaultTextSize. The first ApplyScale call replaces
            /// these fonts and sizes.
            /// </summary>
            public ChatInputControl()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
                BackColor = Background;
                // The right padding reserves the column where the send button and the custom
                // scroll bar are drawn.
                Padding = new Padding(6, 3, scrollBarWidth, 3);
                var font = new Font(ChatFontFamily, DefaultTextSize);
                fonts.Add(font);
                // The height of a measured sample string is the per-line step used by
                // HeightForLines.
                lineHeight = TextRenderer.MeasureText(StringTable.LineMeasureText(), font).Height;
                textBox = new HookedTextBox
                {
                    Multiline = true,
                    WordWrap = true,
                    AcceptsReturn = true,
                    BorderStyle = BorderStyle.None,
                    BackColor = Background,
                    Font = font,
                    Dock = DockStyle.Fill,
                    ScrollBars = ScrollBars.None
                };
                textBox.TextChanged += HandleTextChanged;
                textBox.GotFocus += HandleGotFocus;
                textBox.LostFocus += HandleLostFocus;
                textBox.KeyDown += HandleKeyDown;
                textBox.KeyUp += HandleKeyUp;
                textBox.MouseWheel += HandleMouseWheel;
                Controls.Add(textBox);
                // The placeholder covers the first text line. Clicking it focuses the text box,
                // and UpdatePlaceholder hides it once there is text or focus.
                placeholder = new HookedLabel { Text = StringTable.TextValue245(), AutoSize = false, ForeColor = HintColor, BackColor = Background, Font = font, TextAlign = ContentAlignment.MiddleLeft };
                placeholder.Click += HandlePlaceholderClick;
                Controls.Add(placeholder);
                placeholder.BringToFront();
                // The hint starts hidden with zero height and is shown only by SetHint with
                // non-empty text.
                hintLabel = new HookedLabel { Dock = DockStyle.Bottom, Height = 0, AutoSize = false, ForeColor = HintColor, BackColor = Background, Font = font, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, scrollBarWidth, 0), Visible = false };
                Controls.Add(hintLabel);
                sendImage = LoadLogo();
                sendButton = new HookedPictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(iconWidth, iconHeight), Cursor = Cursors.Hand, BackColor = Background };
                try { sendButton.Image = sendImage; } catch { }
                sendButton.Click += HandleSendClick;
                Controls.Add(sendButton);
                sendButton.BringToFront();
                // Both the panel and the text box accept dropped files, so a drop anywhere on the
                // composer attaches them.
                EnableFileDrop(this);
                EnableFileDrop(textBox);
            }

            /// <summary>
            /// Runs base window processing. If it throws during WM_PAINT, the whole window area is
            /// validated, so Windows stops repeating the failing paint.
            /// </summary>
            private static void SafeWndProc(Control control, ref Message m, WndProcCallback callback)
            {
                try { callback(ref m); }
                catch
                {
                    // Validate the invalidated area to break a failing WM_PAINT loop.
                    if (m.Msg == WmPaint && control.IsHandleCreated) ValidateRect(control.Handle, IntPtr.Zero);
                }
            }

            /// <summary>
            /// Shared drag handlers accept file drops as copy and forward the paths through
            /// FilesDropped.
            /// </summary>
            private void EnableFileDrop(Control control)
            {
                control.AllowDrop = true;
                control.DragEnter += HandleDragEnter;
                control.DragDrop += HandleDragDrop;
            }

            /// <summary>
            /// Runs an action and turns any exception into IsFaulted instead of letting it escape
            /// into a WinForms event.
            /// </summary>
            private void Guard(Action action)
            {
                try { action(); }
                catch { IsFaulted = true; }
            }

            public void FocusInput() => Guard(() => textBox.Focus());

            /// <summary>
            /// Stores the anchor, then recomputes the height from the current line count so the
            /// bottom edge stays at the given y.
            /// </summary>
            public void PlaceAt(int left, int bottom, int width)
            {
                this.left = left;
                this.width = width;
                InputBottom = bottom;
                Guard(UpdatePlacement);
            }

            /// <summary>
            /// Rescales fonts and chrome to the canvas zoom. The text font is textSize·scale with a
            /// floor of 5, and the hint font is 85% of that with a floor of 4.5.
            /// </summary>
            public void ApplyScale(float scale, float textSize)
            {
                if (Math.Abs(scale - appliedScale) < 0.004f && Math.Abs(textSize - appliedTextSize) < 0.01f)
                    return;
                appliedScale = scale;
                appliedTextSize = textSize;
                Guard(() =>
                {
                    // New fonts are created and the old ones are left in the list, because they
                    // may still be assigned to controls until replaced here.
                    var font = new Font(ChatFontFamily, Math.Max(5f, textSize * scale));
                    fonts.Add(font);
                    textBox.Font = font;
                    placeholder.Font = font;
                    lineHeight = TextRenderer.MeasureText(StringTable.LineMeasureText(), font).Height;

                    // Icon and scroll column sizes scale from 16×14 and 20, with floors. Example:
                    // zoom 0.6 gives 12×11 and 16.
                    iconWidth = Math.Max(12, (int)(16f * scale));
                    iconHeight = Math.Max(11, (int)(14f * scale));
                    scrollBarWidth = Math.Max(16, (int)(20f * scale));
                    sendButton.Size = new Size(iconWidth, iconHeight);
                    var small = new Font(ChatFontFamily, Math.Max(4.5f, textSize * scale * 0.85f));
                    fonts.Add(small);
                    hintLabel.Font = small;
                    // The hint band's height comes from a string-table sample in the small font,
                    // plus 1.
                    hintHeight = TextRenderer.MeasureText(StringTable.StringAt2189(), small).Height + 1;
                    hintLabel.Padding = new Padding(0, 0, scrollBarWidth, 0);
                    if (hintLabel.Visible)
                        hintLabel.Height = hintHeight;
                    // Padding scales from 6/3 with floors, and the right side stays the scroll
                    // column.
                    Padding = new Padding(Math.Max(4, (int)(6f * scale)), Math.Max(2, (int)(3f * scale)), scrollBarWidth, Math.Max(2, (int)(3f * scale)));
                    UpdatePlacement();
                });
            }

            /// <summary>
            /// Blank text is ignored. Otherwise the trimmed text is raised and the box cleared, and
            /// the TextChanged handler then shrinks the control back to one line.
            /// </summary>
            private void Submit()
            {
                string text = textBox.Text;
                if (string.IsNullOrWhiteSpace(text)) return;
                Submitted?.Invoke(text.Trim());
                textBox.Clear();
            }

            /// <summary>
            /// Normalises null to empty and returns early when unchanged. Otherwise the hint band
            /// is shown with its height or collapsed to zero, and the control is re-placed because
            /// its height depends on the band.
            /// </summary>
            public void SetHint(string text)
            {
                Guard(() =>
                {
                    text = text ?? string.Empty;
                    if (text == hint) return;
                    hint = text;
                    if (text.Length == 0)
                    {
                        hintLabel.Visible = false;
                        hintLabel.Height = 0;
                    }
                    else
                    {
                        hintLabel.Text = text;
                        hintLabel.Height = hintHeight;
                        hintLabel.Visible = true;
                    }
                    UpdatePlacement();
                });
            }

            /// <summary>
            /// Lines are clamped to 1..3. Example: lineHeight 13, vertical padding 6 and no hint
            /// gives 19 for one line and 45 for five.
            /// </summary>
            private int HeightForLines(int lines) => Math.Max(1, Math.Min(MaxLines, lines)) * lineHeight + Padding.Vertical + (hintLabel.Visible ? hintHeight : 0);

            /// <summary>
            /// The line count includes soft wraps because it asks for the line of the last
            /// character. Failures count as one line.
            /// </summary>
            private int LineCount()
            {
                try { return textBox.TextLength == 0 ? 1 : textBox.GetLineFromCharIndex(textBox.TextLength) + 1; }
                catch { return 1; }
            }

            /// <summary>
            /// The placeholder shows only for an empty, unfocused box.
            /// </summary>
            private void UpdatePlaceholder()
            {
                placeholder.Visible = textBox.TextLength == 0 && !textBox.Focused;
            }

            /// <summary>
            /// Recomputes height from the line count and keeps the bottom at InputBottom.
            /// </summary>
            private void UpdatePlacement()
            {
                if (width <= 0) return;
                int height = HeightForLines(LineCount());
                var bounds = new Rectangle(left, InputBottom - height, width, height);
                // Setting new bounds raises OnResize, which places the button and placeholder.
                // When the bounds are unchanged they are placed directly, so the placeholder still
                // tracks padding or line-height changes.
                if (Bounds != bounds) Bounds = bounds;
                else
                {
                    PlaceSendButton();
                    PlacePlaceholder();
                }
                UpdatePlaceholder();
            }

            /// <summary>
            /// Index of the top visible line from the edit control, or 0 if the call fails.
            /// </summary>
            private int FirstVisibleLine
            {
                get { try { return SendMessage(textBox.Handle, EmGetFirstVisibleLine, 0, 0); } catch { return 0; } }
            }

            /// <summary>
            /// EM_LINESCROLL scrolls relative to the current position, so the delta from the first
            /// visible line is sent. The panel is then invalidated to move the thumb.
            /// </summary>
            private void ScrollToLine(int line)
            {
                int delta = line - FirstVisibleLine;
                if (delta != 0)
                    SendMessage(textBox.Handle, EmLineScroll, 0, delta);
                Invalidate();
            }

            /// <summary>
            /// Only text over three lines gets a scroll bar, and only when at least 14 pixels fit
            /// between the padding top and the send button. The bar is a quarter of the scroll
            /// column wide, with a minimum of 4, and centred in it.
            /// </summary>
            private bool TryGetScrollBar(out Rectangle track, out Rectangle thumb)
            {
                track = thumb = Rectangle.Empty;
                int lines = LineCount();
                if (lines <= MaxLines) return false;
                int barWidth = Math.Max(4, scrollBarWidth / 4);
                int top = Padding.Top + 1;
                int bottom = sendButton.Top - 4;
                if (bottom - top < 14) return false;
                track = new Rectangle(ClientSize.Width - scrollBarWidth + (scrollBarWidth - barWidth) / 2, top, barWidth, bottom - top);
                // Thumb height is the visible share of the lines, with a minimum of 10. Example:
                // six lines in a 30 pixel track gives 30·3/6 = 15, and the first line can go up to
                // 3.
                int thumbHeight = Math.Max(10, track.Height * MaxLines / lines);
                int max = lines - MaxLines;
                float ratio = max > 0 ? Math.Max(0f, Math.Min(1f, (float)FirstVisibleLine / max)) : 0f;
                thumb = new Rectangle(track.X, track.Y + (int)(ratio * (track.Height - thumbHeight)), barWidth, thumbHeight);
                return true;
            }

            /// <summary>
            /// Draws only the custom scroll bar. The children paint everything else, and Guard
            /// keeps paint failures from escaping.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Guard(() =>
                {
                    if (!TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var path = PillPath(track))
                    using (var fill = new SolidBrush(TrackColor))
                        e.Graphics.FillPath(fill, path);
                    using (var path = PillPath(thumb))
                    using (var fill = new SolidBrush(ThumbColor))
                        e.Graphics.FillPath(fill, path);
                });
            }

            private static GraphicsPath PillPath(Rectangle rect)
            {
                float d = Math.Min(rect.Width, rect.Height);
                var p = new GraphicsPath();
                p.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
                p.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
                p.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
                p.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
                p.CloseFigure();
                return p;
            }

            /// <summary>
            /// A press on the thumb starts a captured drag from the current first line. A press on
            /// the track pages by three lines toward the click, clamped to the last scrollable
            /// line.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                Guard(() =>
                {
                    if (e.Button != MouseButtons.Left || !TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    if (thumb.Contains(e.Location))
                    {
                        draggingThumb = true;
                        dragStartY = e.Y;
                        dragStartLine = FirstVisibleLine;
                        Capture = true;
                    }
                    else if (track.Contains(e.Location))
                    {
                        int max = Math.Max(0, LineCount() - MaxLines);
                        int target = e.Y < thumb.Y ? FirstVisibleLine - MaxLines : FirstVisibleLine + MaxLines;
                        ScrollToLine(Math.Max(0, Math.Min(max, target)));
                    }
                });
            }

            /// <summary>
            /// Maps pointer travel to lines through the free track length and rounds. Example: span
            /// 15 and max 3 means 5 pixels down moves one line.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                Guard(() =>
                {
                    if (!draggingThumb || !TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    int max = Math.Max(0, LineCount() - MaxLines);
                    float span = track.Height - thumb.Height;
                    if (max <= 0 || span <= 0f) return;
                    int target = dragStartLine + (int)Math.Round((e.Y - dragStartY) / span * max);
                    ScrollToLine(Math.Max(0, Math.Min(max, target)));
                });
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                if (draggingThumb)
                {
                    draggingThumb = false;
                    Capture = false;
                }
            }

            /// <summary>
            /// Enter submits and Shift+Enter inserts a newline. Escape hands focus back to the
            /// parent. Ctrl+V is intercepted only for clipboard images or file lists; plain text
            /// still pastes normally because the key press is not suppressed.
            /// </summary>
            private void HandleKeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter && !e.Shift)
                {
                    e.SuppressKeyPress = true;
                    Guard(Submit);
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    Guard(() => Parent?.Focus());
                }
                else if (e.Control && e.KeyCode == Keys.V)
                    Guard(() =>
                    {
                        // An image is checked before a file list, so a clipboard holding both
                        // attaches the image.
                        if (Clipboard.ContainsImage())
                        {
                            var image = Clipboard.GetImage();
                            if (image != null)
                            {
                                e.SuppressKeyPress = true;
                                ImagePasted?.Invoke(image);
                            }
                        }
                        else if (Clipboard.ContainsFileDropList())
                        {
                            var paths = Clipboard.GetFileDropList().Cast<string>().ToArray();
                            if (paths.Length > 0)
                            {
                                e.SuppressKeyPress = true;
                                FilesDropped?.Invoke(paths);
                            }
                        }
                    });
            }

            /// <summary>
            /// The send button is centred in the scroll column, moved 1 pixel left, and sits 3
            /// pixels above the bottom edge.
            /// </summary>
            private void PlaceSendButton()
            {
                sendButton.Location = new Point(ClientSize.Width - scrollBarWidth + Math.Max(0, (scrollBarWidth - sendButton.Width) / 2 - 1), ClientSize.Height - sendButton.Height - 3);
            }

            /// <summary>
            /// The placeholder covers the first text line inside the padding, at least 1 pixel
            /// wide.
            /// </summary>
            private void PlacePlaceholder()
            {
                placeholder.Bounds = new Rectangle(Padding.Left, Padding.Top, Math.Max(1, ClientSize.Width - Padding.Left - Padding.Right), lineHeight + 2);
            }

            /// <summary>
            /// Clips the control to rounded corners once it is larger than twice the radius both
            /// ways, disposing the region it replaces. It then re-places the send button and
            /// placeholder for the new size.
            /// </summary>
            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
                Guard(() =>
                {
                    using (var path = new GraphicsPath())
                    {
                        const float radius = 7f;
                        Rectangle r = ClientRectangle;
                        if (r.Width > 2 * radius && r.Height > 2 * radius)
                        {
                            path.AddArc(r.X, r.Y, radius, radius, 180, 90);
                            path.AddArc(r.Right - radius - 1, r.Y, radius, radius, 270, 90);
                            path.AddArc(r.Right - radius - 1, r.Bottom - radius - 1, radius, radius, 0, 90);
                            path.AddArc(r.X, r.Bottom - radius - 1, radius, radius, 90, 90);
                            path.CloseFigure();
                            Region old = Region;
                            Region = new Region(path);
                            old?.Dispose();
                        }
                    }
                    PlaceSendButton();
                    PlacePlaceholder();
                });
            }

            /// <summary>
            /// On disposal, the send image is detached from its button before being disposed, and
            /// every font this control created is released.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    try { sendButton.Image = null; sendImage?.Dispose(); } catch { }
                    foreach (Font font in fonts)
                    {
                        try { font.Dispose(); } catch { }
                    }
                    fonts.Clear();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// File drops are accepted as copy. An empty or missing path list is ignored.
            /// </summary>
            private void HandleDragEnter(object sender, DragEventArgs e) => Guard(() => { if (e.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy; });
            private void HandleDragDrop(object sender, DragEventArgs e) => Guard(() => { if (!(e.Data?.GetData(DataFormats.FileDrop) is string[] paths) || paths.Length == 0) return; FilesDropped?.Invoke(paths); });
            /// <summary>
            /// Every text change may change the line count, so the placeholder, height and scroll
            /// bar are all refreshed.
            /// </summary>
            private void HandleTextChanged(object sender, EventArgs e) => Guard(() => { UpdatePlaceholder(); UpdatePlacement(); Invalidate(); });
            private void HandleGotFocus(object sender, EventArgs e) => Guard(UpdatePlaceholder);
            private void HandleLostFocus(object sender, EventArgs e) => Guard(UpdatePlaceholder);
            /// <summary>
            /// Key release and wheel events repaint so the scroll thumb follows caret moves and
            /// wheel scrolling.
            /// </summary>
            private void HandleKeyUp(object sender, KeyEventArgs e) => Guard(Invalidate);
            private void HandleMouseWheel(object sender, MouseEventArgs e) => Guard(Invalidate);
            private void HandlePlaceholderClick(object sender, EventArgs e) => Guard(() => textBox.Focus());
            private void HandleSendClick(object sender, EventArgs e) => Guard(Submit);

            /// <summary>
            /// Child control types that route their window messages through SafeWndProc, so a paint
            /// failure in one child does not loop.
            /// </summary>
            private sealed class HookedTextBox : TextBox
            {
                protected override void WndProc(ref Message m) { SafeWndProc(this, ref m, base.WndProc); }
            }

            private sealed class HookedLabel : Label
            {
                protected override void WndProc(ref Message m) { SafeWndProc(this, ref m, base.WndProc); }
            }

            private sealed class HookedPictureBox : PictureBox
            {
                protected override void WndProc(ref Message m) { SafeWndProc(this, ref m, base.WndProc); }
            }
        }

        /// <summary>
        /// Native thread view. Each entry is a read-only RichTextBox plus an optional PictureBox,
        /// laid out by hand inside the panel. The panel paints rounded bubbles behind the text
        /// boxes and its own scroll bar, and scrolls by moving the child controls rather than
        /// through autoscroll. Guarded failures set IsFaulted so the attributes rebuild it.
        /// </summary>
        private sealed class ChatHistoryPanel : Panel
        {
            private const int WmPaint = 15;
            private const int WmMouseWheel = 522;

            private FontSet regularFonts;
            private FontSet monoFonts;
            private FontSet italicFonts;
            /// <summary>
            /// Pixel offset of the content top above the panel's client area. RelayoutEntries keeps
            /// it between 0 and contentHeight minus the client height.
            /// </summary>
            private int scrollOffset;
            private int contentHeight;
            private bool draggingThumb;
            private int dragStartY;
            private int dragStartOffset;
            /// <summary>
            /// One record per displayed entry, in the order SetEntries received them.
            /// </summary>
            private readonly List<EntryControls> items = new List<EntryControls>();
            private readonly List<Font> fonts = new List<Font>();
            private int scrollBarWidth = 12;
            private int lineHeight = 12;
            private float scale = -1f;
            /// <summary>
            /// Entry count used for the current controls. Setting it to -1 forces the next
            /// SetEntries to rebuild every control.
            /// </summary>
            private int entryCount = -1;
            /// <summary>
            /// Text length of the last entry at the last update. A change with the same count
            /// updates only that entry's controls.
            /// </summary>
            private int lastTextLength = -1;
            private float textSize = DefaultTextSize;

            private const TextFormatFlags MeasureFlags = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl;

            [DllImport("user32.dll", EntryPoint = "ValidateRect")]
            private static extern bool ValidateRect(IntPtr hWnd, IntPtr rect);

            public ChatHistoryPanel()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
                BackColor = PanelBackground;
                Padding = new Padding(2, 2, scrollBarWidth, 2);
            }

            public bool IsFaulted { get; private set; }

            /// <summary>
            /// Base message processing guarded as in SafeWndProc: a failing WM_PAINT validates the
            /// window so it is not resent.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                try { base.WndProc(ref m); }
                catch
                {
                    if (m.Msg == WmPaint && IsHandleCreated) ValidateRect(Handle, IntPtr.Zero);
                }
            }

            private void Guard(Action action)
            {
                try { action(); }
                catch { IsFaulted = true; }
            }

            /// <summary>
            /// Spacing values scale with zoom from their canvas-unit sizes, each with a pixel
            /// floor.
            /// </summary>
            private int EntryGap => Math.Max(4, (int)(6f * scale));

            private int SideMargin => Math.Max(6, (int)(8f * scale));

            private int BubbleInsetX => Math.Max(4, (int)(6f * scale));

            private int BubbleInsetY => Math.Max(2, (int)(3f * scale));

            private int CompactGap => Math.Max(1, (int)(2f * scale));

            /// <summary>
            /// Rebuilds all three font sets and the line height at baseSize·zoom, floor 5, and
            /// scales the scroll column. It ignores changes under 0.004 zoom and 0.01 size.
            /// </summary>
            public void ApplyScale(float zoom, float baseSize)
            {
                if (Math.Abs(zoom - scale) < 0.004f && Math.Abs(baseSize - textSize) < 0.01f)
                    return;
                scale = zoom;
                textSize = baseSize;
                Guard(() =>
                {
                    float size = Math.Max(5f, baseSize * zoom);
                    regularFonts = CreateFontSet(fonts, ChatFontFamily, size, FontStyle.Regular);
                    monoFonts = CreateFontSet(fonts, FontFamily.GenericMonospace, size, FontStyle.Regular);
                    italicFonts = CreateFontSet(fonts, ChatFontFamily, size, FontStyle.Italic);
                    lineHeight = Math.Max(8, TextRenderer.MeasureText(StringTable.LineMeasureText(), regularFonts.Regular).Height);
                    scrollBarWidth = Math.Max(10, (int)(12f * zoom));
                    Padding = new Padding(2, 2, scrollBarWidth, 2);
                    // Forces the next SetEntries to recreate every entry control, because existing
                    // boxes still hold the old fonts and sizes.
                    entryCount = -1;
                });
            }

            /// <summary>
            /// Moves and resizes the panel. A width change invalidates the entry count so
            /// SetEntries rebuilds with new wrap widths. A height-only change just repositions the
            /// entries, keeping the scroll offset.
            /// </summary>
            public void PlaceAt(int left, int top, int width, int height)
            {
                var bounds = new Rectangle(left, top, width, height);
                if (Bounds == bounds) return;
                bool widthChanged = Bounds.Width != width;
                Bounds = bounds;
                if (widthChanged)
                {
                    entryCount = -1;
                    return;
                }
                Guard(() => RelayoutEntries(false));
            }

            /// <summary>
            /// Detects change by entry count and the last entry's text length. Example: a reply
            /// growing from 40 to 55 characters with the same count updates only the last entry,
            /// then scrolls to the end. A new entry, or a reset count of -1, rebuilds everything.
            /// </summary>
            public void SetEntries(IReadOnlyList<ChatEntry> entries)
            {
                int textLength = entries.Count > 0 ? (entries[entries.Count - 1].Text ?? string.Empty).Length : 0;
                if (entries.Count == entryCount && textLength == lastTextLength)
                    return;
                // The last-only path also needs one control record per entry; otherwise it falls
                // back to a full rebuild.
                bool updateLastOnly = entries.Count == entryCount && items.Count == entries.Count && items.Count > 0;
                entryCount = entries.Count;
                lastTextLength = textLength;
                Guard(() =>
                {
                    if (updateLastOnly)
                    {
                        UpdateEntryControls(items[items.Count - 1], entries[entries.Count - 1]);
                        RelayoutEntries(true);
                        return;
                    }
                    // Old controls are removed and disposed, and each image box's bitmap is
                    // disposed too, because CreateEntryControls gives each box its own copy.
                    foreach (var item in items)
                    {
                        try
                        {
                            Controls.Remove(item.TextBox);
                            item.TextBox.Dispose();
                        }
                        catch { }
                        if (item.ImageBox != null)
                        {
                            try
                            {
                                Controls.Remove(item.ImageBox);
                                var image = item.ImageBox.Image;
                                item.ImageBox.Image = null;
                                image?.Dispose();
                                item.ImageBox.Dispose();
                            }
                            catch { }
                        }
                    }
                    items.Clear();
                    foreach (var entry in entries)
                        items.Add(CreateEntryControls(entry));
                    RelayoutEntries(true);
                });
            }

            /// <summary>
            /// Creates the text box, context menu, event hooks and optional image box for one
            /// entry, adds them to the panel and sizes them through UpdateEntryControls.
            /// </summary>
            private EntryControls CreateEntryControls(ChatEntry entry)
            {
                var textBox = new EntryTextBox
                {
                    ReadOnly = true,
                    BorderStyle = BorderStyle.None,
                    ScrollBars = RichTextBoxScrollBars.None,
                    WordWrap = true,
                    Multiline = true,
                    HideSelection = false,
                    DetectUrls = false,
                    TabStop = false,
                    Cursor = entry.Role == ChatRole.Thinking ? Cursors.Hand : Cursors.IBeam,
                    BackColor = entry.Role == ChatRole.User ? UserBubble : entry.Role == ChatRole.Assistant ? AssistantBubble : PanelBackground,
                    ForeColor = entry.Role == ChatRole.Thinking ? PlaceholderText : entry.Role == ChatRole.System ? MutedText : BodyText
                };
                // The box grows to the height the rich text reports for its content, plus 2,
                // correcting any estimate made from the measurement.
                textBox.ContentsResized += (s, a) =>
                {
                    try { ((RichTextBox)s).Height = a.NewRectangle.Height + 2; } catch { }
                };

                // Keeps at most one visible selection, since HideSelection is false and unfocused
                // boxes would otherwise keep showing theirs.
                void ClearOtherSelections()
                {
                    foreach (var other in items)
                        if (other.TextBox != textBox)
                            other.TextBox.Select(0, 0);
                }

                var menu = new ContextMenuStrip();
                // Copy copies the selection, or the whole entry when nothing is selected.
                menu.Items.Add(StringTable.CopyMenuText(), null, (s, a) => Guard(() =>
                {
                    if (textBox.SelectionLength == 0)
                        textBox.SelectAll();
                    textBox.Copy();
                }));
                menu.Items.Add(StringTable.ClearSelectionMenuText(), null, (s, a) => ClearOtherSelections());
                textBox.ContextMenuStrip = menu;
                // Wheel over an entry scrolls the whole history by three lines per notch direction
                // instead of scrolling the box.
                textBox.MouseWheel += (s, a) => Guard(() => ScrollTo(scrollOffset - Math.Sign(a.Delta) * 3 * lineHeight));
                textBox.Enter += (s, a) => Guard(ClearOtherSelections);
                var controls = new EntryControls { TextBox = textBox, Role = entry.Role, Entry = entry };
                // Collapsible Thinking entries toggle on click, re-render their text and shift the
                // entries below, without scrolling to the end.
                if (entry.Role == ChatRole.Thinking && entry.Collapsible)
                    textBox.Click += (s, a) => Guard(() =>
                    {
                        entry.Expanded = !entry.Expanded;
                        UpdateEntryControls(controls, entry);
                        RelayoutEntries(false);
                    });
                if (entry.Image != null)
                {
                    controls.ImageBox = new EntryImageBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = PanelBackground };
                    // The image box gets its own copy of the entry image, which the panel disposes
                    // later. A failed copy leaves the box empty but keeps its space.
                    try { controls.ImageBox.Image = new Bitmap(entry.Image); } catch { }
                    Controls.Add(controls.ImageBox);
                }
                Controls.Add(textBox);
                UpdateEntryControls(controls, entry);
                return controls;
            }

            /// <summary>
            /// Sizes one entry's box to its measured text and fills it. Sizing happens before the
            /// text is set, so the box already has its width when the rich text wraps.
            /// </summary>
            private void UpdateEntryControls(EntryControls controls, ChatEntry entry)
            {
                var textBox = controls.TextBox;
                // Usable width excludes the padding (scroll column included) and both side
                // margins, with a floor of 24.
                int available = Math.Max(24, ClientSize.Width - Padding.Horizontal - 2 * SideMargin);
                if (controls.ImageBox != null && entry.Image != null && entry.Image.Width > 0 && entry.Image.Height > 0)
                {
                    // Images are shrunk to 72% of that width, floor 48, never enlarged, and each
                    // side is at least 24 pixels.
                    int maxImageWidth = Math.Max(48, (int)(available * 0.72f));
                    double imageScale = Math.Min(1d, (double)maxImageWidth / entry.Image.Width);
                    controls.ImageBox.Size = new Size(Math.Max(24, (int)(entry.Image.Width * imageScale)), Math.Max(24, (int)(entry.Image.Height * imageScale)));
                }
                if (entry.Role == ChatRole.Thinking)
                {
                    string thinking = (entry.Collapsible ? entry.Expanded ? StringTable.TextValue242() : StringTable.TextValue241() : StringTable.TextValue62())
                        + (entry.Text ?? string.Empty)
                        + (entry.Expanded && !string.IsNullOrEmpty(entry.Detail) ? StringTable.TextValue243() + entry.Detail : StringTable.TextValue62());
                    int thinkingWidth = Math.Max(24, (int)(available * 0.92f));
                    // Thinking text wraps at 92% of the available width in italic. Empty text is
                    // measured as string-table sample text, so the box keeps one line of height.
                    Size thinkingSize = TextRenderer.MeasureText(thinking.Length == 0 ? StringTable.TextValue142() : thinking, italicFonts.Italic, new Size(thinkingWidth, int.MaxValue), MeasureFlags);
                    textBox.Font = italicFonts.Italic;
                    // The box is the measured width plus slack of a third of a line, at least 4,
                    // capped at the wrap width, so short messages get narrow bubbles.
                    textBox.Width = Math.Min(thinkingWidth, thinkingSize.Width + Math.Max(4, lineHeight / 3));
                    textBox.Height = thinkingSize.Height + 4;
                    textBox.Text = thinking;
                    if (textBox.Height < lineHeight)
                        textBox.Height = lineHeight;
                    // Moving the caret to the end clears the selection that setting text or
                    // formatting leaves behind.
                    textBox.Select(textBox.TextLength, 0);
                    return;
                }
                string raw = entry.Text ?? string.Empty;
                bool code = entry.Role == ChatRole.Assistant && LooksLikeCode(raw);
                var set = entry.Role == ChatRole.System ? italicFonts : code ? monoFonts : regularFonts;
                var runs = ChatMarkup.Parse(raw);
                // The box shows the plain text, and styling is applied afterwards by selecting
                // ranges. The run offsets assume the runs' texts, in order, match the plain text
                // character for character.
                string plain = ChatMarkup.PlainText(raw);
                int maxWidth = entry.Role == ChatRole.System ? available : Math.Max(24, (int)(available * 0.8f));
                // If any run is bold, the whole text is measured bold, the wider of the two, so
                // bold spans are less likely to wrap past the measured size.
                Font measureFont = runs.Any(run => run.Bold) ? set.Bold : set.Regular;
                Size size = TextRenderer.MeasureText(plain.Length == 0 ? StringTable.TextValue142() : plain, measureFont, new Size(maxWidth, int.MaxValue), MeasureFlags);
                textBox.Font = set.Regular;
                textBox.Width = Math.Min(maxWidth, size.Width + Math.Max(4, lineHeight / 3));
                textBox.Height = size.Height + 4;
                textBox.Text = plain;
                int offset = 0;
                foreach (var run in runs)
                {
                    if (run.Text.Length > 0 && (run.Bold || run.Italic))
                    {
                        textBox.Select(offset, run.Text.Length);
                        textBox.SelectionFont = set.GetFontFor(run);
                    }
                    offset += run.Text.Length;
                }
                if (textBox.Height < lineHeight)
                    textBox.Height = lineHeight;
                // System entries are centred within their box, and RelayoutEntries also centres
                // the box in the panel.
                if (entry.Role == ChatRole.System)
                {
                    textBox.SelectAll();
                    textBox.SelectionAlignment = HorizontalAlignment.Center;
                }
                textBox.Select(textBox.TextLength, 0);
            }

            /// <summary>
            /// First pass: gives each entry a content-space top and height. Second pass: places
            /// controls at top minus the scroll offset. Passing true jumps to the end of the
            /// thread.
            /// </summary>
            private void RelayoutEntries(bool scrollToEnd)
            {
                // Starts one bubble inset below the padding, so the first bubble's inflated top
                // edge stays inside the view.
                int y = Padding.Top + BubbleInsetY + 1;
                int left = Padding.Left + SideMargin;
                int right = ClientSize.Width - Padding.Right - SideMargin;
                int imageGap = Math.Max(2, (int)(3f * scale));
                foreach (var item in items)
                {
                    item.Top = y;
                    int imageHeight = item.ImageBox != null ? item.ImageBox.Height + imageGap : 0;
                    item.Height = imageHeight + item.TextBox.Height;
                    // Bubble entries are separated by both insets plus the gap, because their
                    // painted bubbles extend BubbleInsetY above and below the box. System and
                    // Thinking entries use the compact gap.
                    y += item.Height + (IsSystemOrThinking(item.Role) ? CompactGap : 2 * BubbleInsetY + EntryGap);
                }
                contentHeight = y + Padding.Bottom;
                int maxOffset = Math.Max(0, contentHeight - ClientSize.Height);
                if (scrollToEnd)
                    scrollOffset = maxOffset;
                scrollOffset = Math.Max(0, Math.Min(maxOffset, scrollOffset));
                foreach (var item in items)
                {
                    int top = item.Top - scrollOffset;
                    if (item.ImageBox != null)
                    {
                        // User images and text hug the right margin. System text is centred
                        // without crossing the left margin, and the rest sits at the left margin.
                        int imageX = item.Role == ChatRole.User ? right - item.ImageBox.Width : left;
                        var imageLocation = new Point(imageX, top);
                        if (item.ImageBox.Location != imageLocation)
                            item.ImageBox.Location = imageLocation;
                        top += item.ImageBox.Height + imageGap;
                    }
                    int textX = item.Role == ChatRole.User ? right - item.TextBox.Width
                        : item.Role == ChatRole.System ? Math.Max(left, (left + right - item.TextBox.Width) / 2)
                        : left;
                    var textLocation = new Point(textX, top);
                    // Locations are set only when they differ, which avoids needless moves of the
                    // many child controls.
                    if (item.TextBox.Location != textLocation)
                        item.TextBox.Location = textLocation;
                }
                Invalidate();
            }

            /// <summary>
            /// Clamps the requested offset, and re-lays out only when it actually changes.
            /// </summary>
            private void ScrollTo(int offset)
            {
                int maxOffset = Math.Max(0, contentHeight - ClientSize.Height);
                offset = Math.Max(0, Math.Min(maxOffset, offset));
                if (offset == scrollOffset) return;
                scrollOffset = offset;
                RelayoutEntries(false);
            }

            /// <summary>
            /// A wheel notch scrolls three lines, opposite to the sign of the delta, so wheel up
            /// shows earlier messages.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                base.OnMouseWheel(e);
                Guard(() => ScrollTo(scrollOffset - Math.Sign(e.Delta) * 3 * lineHeight));
            }

            /// <summary>
            /// A bar exists only when content exceeds the client height and at least 16 pixels of
            /// track fit. It is a third of the scroll column wide, with a minimum of 4.
            /// </summary>
            private bool TryGetScrollBar(out Rectangle track, out Rectangle thumb)
            {
                track = thumb = Rectangle.Empty;
                int total = contentHeight;
                int visible = ClientSize.Height;
                if (total <= visible || visible <= 0) return false;
                int barWidth = Math.Max(4, scrollBarWidth / 3);
                int top = Padding.Top + 1;
                int bottom = ClientSize.Height - Padding.Bottom - 1;
                if (bottom - top < 16) return false;
                track = new Rectangle(ClientSize.Width - scrollBarWidth + (scrollBarWidth - barWidth) / 2, top, barWidth, bottom - top);
                // The thumb is proportional to the visible share, with a minimum of 12. Example:
                // 200 visible of 800 in a 190 track gives 47.
                int thumbHeight = Math.Max(12, track.Height * visible / total);
                int max = total - visible;
                float ratio = max > 0 ? Math.Max(0f, Math.Min(1f, (float)scrollOffset / max)) : 0f;
                thumb = new Rectangle(track.X, track.Y + (int)(ratio * (track.Height - thumbHeight)), barWidth, thumbHeight);
                return true;
            }

            /// <summary>
            /// Draws the bubbles for user and assistant entries behind their text boxes, then the
            /// scroll bar when one exists.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Guard(() =>
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    int radius = Math.Max(3, (int)(5f * scale));
                    foreach (var item in items)
                    {
                        if (item.Role == ChatRole.System || item.Role == ChatRole.Thinking) continue;
                        Rectangle bubble = item.TextBox.Bounds;
                        // Each bubble is the text box bounds grown by the insets, so it frames the
                        // box with padding. Images sit outside it.
                        bubble.Inflate(BubbleInsetX, BubbleInsetY);
                        using (var path = RoundedPath(bubble, radius))
                        using (var fill = new SolidBrush(item.Role == ChatRole.User ? UserBubble : AssistantBubble))
                            e.Graphics.FillPath(fill, path);
                    }
                    if (!TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    using (var path = PillPath(track))
                    using (var fill = new SolidBrush(Color.FromArgb(28, 60, 66, 74)))
                        e.Graphics.FillPath(fill, path);
                    using (var path = PillPath(thumb))
                    using (var fill = new SolidBrush(Color.FromArgb(154, 161, 169)))
                        e.Graphics.FillPath(fill, path);
                });
            }

            private static GraphicsPath RoundedPath(Rectangle rect, int radius)
            {
                // The corner diameter is capped by the rectangle's smaller side, and a degenerate
                // rectangle becomes a plain rectangle path.
                float d = Math.Min(2f * radius, Math.Min(rect.Width, rect.Height));
                var p = new GraphicsPath();
                if (d <= 0f)
                {
                    p.AddRectangle(rect);
                    return p;
                }
                p.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
                p.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
                p.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
                p.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
                p.CloseFigure();
                return p;
            }

            private static GraphicsPath PillPath(Rectangle rect)
            {
                float d = Math.Min(rect.Width, rect.Height);
                var p = new GraphicsPath();
                p.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
                p.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
                p.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
                p.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
                p.CloseFigure();
                return p;
            }

            /// <summary>
            /// A press on the thumb starts a captured drag. A press on the track pages by one
            /// client height toward the click.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                Guard(() =>
                {
                    if (e.Button != MouseButtons.Left || !TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    if (thumb.Contains(e.Location))
                    {
                        draggingThumb = true;
                        dragStartY = e.Y;
                        dragStartOffset = scrollOffset;
                        Capture = true;
                        return;
                    }
                    if (track.Contains(e.Location))
                    {
                        int page = ClientSize.Height;
                        ScrollTo(e.Y < thumb.Y ? scrollOffset - page : scrollOffset + page);
                    }
                });
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                Guard(() =>
                {
                    if (!draggingThumb || !TryGetScrollBar(out Rectangle track, out Rectangle thumb)) return;
                    int max = Math.Max(0, contentHeight - ClientSize.Height);
                    float span = track.Height - thumb.Height;
                    if (max <= 0 || span <= 0f) return;
                    // Pointer travel maps to pixels of offset through the free track length,
                    // relative to the offset at mouse down.
                    ScrollTo(dragStartOffset + (int)Math.Round((e.Y - dragStartY) / span * max));
                });
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                if (draggingThumb)
                {
                    draggingThumb = false;
                    Capture = false;
                }
            }

            /// <summary>
            /// Releases every font created by ApplyScale. Child controls are disposed by the base
            /// class as children of this panel.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (Font font in fonts)
                    {
                        try { font.Dispose(); } catch { }
                    }
                    fonts.Clear();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// System and Thinking entries share the compact spacing and are drawn without bubbles.
            /// </summary>
            internal static bool IsSystemOrThinking(ChatRole role) => role == ChatRole.System || role == ChatRole.Thinking;

            private sealed class EntryTextBox : RichTextBox
            {
                protected override void WndProc(ref Message m)
                {
                    // Ctrl+wheel scrolls the history instead of zooming the text.
                    if (m.Msg == WmMouseWheel && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        // The wheel delta is the signed high word of WParam. It is replayed
                        // through OnMouseWheel so the MouseWheel handler from CreateEntryControls
                        // scrolls the history.
                        int delta = (short)((long)m.WParam >> 16);
                        try { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); } catch { }
                        return;
                    }
                    try { base.WndProc(ref m); }
                    catch
                    {
                        if (m.Msg == WmPaint && IsHandleCreated) ValidateRect(Handle, IntPtr.Zero);
                    }
                }
            }

            /// <summary>
            /// Image box whose window messages are guarded the same way, so a failing paint is
            /// validated rather than repeated.
            /// </summary>
            private sealed class EntryImageBox : PictureBox
            {
                protected override void WndProc(ref Message m)
                {
                    try { base.WndProc(ref m); }
                    catch
                    {
                        if (m.Msg == WmPaint && IsHandleCreated) ValidateRect(Handle, IntPtr.Zero);
                    }
                }
            }

            /// <summary>
            /// Per-entry record: Top is the content-space top before scrolling, and Height includes
            /// any image plus its gap.
            /// </summary>
            private sealed class EntryControls
            {
                public EntryTextBox TextBox;
                public EntryImageBox ImageBox;
                public ChatRole Role;
                public ChatEntry Entry;
                public int Top;
                public int Height;
            }
        }
    }
}
