/*
 * Hosts a chat panel on a Grasshopper component that drives an external language model to read,
 * replace and create structural models. SolveInstance takes the input models, or converts the
 * input geometry into one, and seeds the working model `existing`. It also stores the API key and
 * model name for the next prompt. ChatSubmit runs the request on a worker thread. The chat tools
 * there read and replace `existing`, add to `producedModels` and raise the placement flags. Finish
 * then runs on the UI thread: it turns new session log lines into panel entries, places models if
 * asked, and re-solves so the outputs show the new state. The panel transcript, the session
 * history and the settings round-trip through Write and Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Valdelio.Core.Chat;
using Valdelio.Core.StructuralModels;
using Valdelio.RhinoShared;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Localization;

namespace Valdelio.Grasshopper.Components.Model
{
    /// <summary>
    /// Chat with a Claude model to build or extend a structural model.
    /// </summary>
    public sealed class GH_ModelChat : GH_ValdelioComponent, IChatCanvasOwner
    {
        // ---------------- inputs ----------------
        int iModel, iGeometry, iApiKey, iChatModel;
        // ---------------- outputs ----------------
        int oResponse, oModel, oModels, oLog;
        /// <summary>
        /// Working model that the chat edits. SolveInstance fills it only while it is null. The
        /// chat tools replace it from the worker thread, Finish swaps it for a shallow clone after
        /// each reply, and OnClear sets it to null.
        /// </summary>
        StructuralModel existing;

        // ---------------- chat panel (canvas) ----------------
        readonly ClaudeChatSession session = new ClaudeChatSession();
        /// <summary>
        /// Transcript shown in the panel. Only role and text survive serialization; images and
        /// thinking details are lost on save.
        /// </summary>
        readonly List<ChatEntry> chatEntries = new List<ChatEntry>();
        /// <summary>
        /// Files and images waiting for the next submit. ChatSubmit copies them into the request
        /// and then empties this list.
        /// </summary>
        readonly List<ChatAttachment> attachments = new List<ChatAttachment>();
        /// <summary>
        /// Models created by the chat tools, output as a list.
        /// </summary>
        readonly List<StructuralModel> producedModels = new List<StructuralModel>();
        /// <summary>
        /// Replaced on every solve from the Model input, or by the model built from geometry. The
        /// tools get it through a getter, so they see whichever list is current when they run.
        /// </summary>
        List<StructuralModel> currentModels = new List<StructuralModel>();
        /// <summary>
        /// Thumbnail cache keyed by attachment object. An entry lives only as long as its
        /// attachment is reachable, so removing an attachment from the pending list lets its
        /// thumbnail go.
        /// </summary>
        readonly ConditionalWeakTable<ChatAttachment, System.Drawing.Image> pendingThumbs = new ConditionalWeakTable<ChatAttachment, System.Drawing.Image>();
        /// <summary>
        /// These flags are written on the worker thread (busy by ChatSubmit, the other two by the
        /// tools) and read on the UI thread; volatile keeps those reads current.
        /// </summary>
        volatile bool chatBusy;
        volatile bool analysisRequested;
        volatile bool checkRequested;
        /// <summary>
        /// Number of session.Log lines already turned into panel entries. Finish skips this many
        /// lines; Read and OnClear reset it to 0.
        /// </summary>
        int printedCount = 0;
        /// <summary>
        /// Files larger than this, 24 MiB (24 × 1024 × 1024 bytes), are refused before they are
        /// read.
        /// </summary>
        const long MaxAttachmentBytes = 25165824L;
        /// <summary>
        /// API key from the input of the last solution (not serialized).
        /// </summary>
        string lastApiKey = string.Empty;
        /// <summary>
        /// chatModel is the effective model, recomputed on every solve from the input or from
        /// selectedModel. selectedModel is the menu choice, and it is the one that is saved.
        /// </summary>
        string chatModel = StringTable.LookupString846();
        string selectedModel = StringTable.LookupString846();
        string chatEffort = StringTable.LookupString847();
        bool useOAuth = false;
        /// <summary>
        /// Tool-call round limit sent as MaxIterations, floored at 1. Read accepts only positive
        /// stored values.
        /// </summary>
        int chatMaxIterations = 20;
        /// <summary>
        /// Chat panel dimensions (component-relative, so they survive canvas zoom/pan).
        /// </summary>
        double chatPanelHeight = 300.0;
        double chatPanelWidth = 360.0;
        /// <summary>
        /// Chat text size, set through the right-click menu.
        /// </summary>
        double chatTextSize = 6.75;

        /// <summary>
        /// Static, so every instance of the component sends the same system prompt.
        /// </summary>
        static readonly string SystemPrompt = StringTable.LookupString949();

        public GH_ModelChat()
            : base(
                StringTable.TextValue249(), StringTable.LookupString848(), StringTable.LookupString849(),
                StringTable.LookupString751())
        { }

        public override Guid ComponentGuid => new Guid(StringTable.LookupString850());

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.TextValue247());

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Renders the multiline text chat panel attached to this component.
        /// </summary>
        public override void CreateAttributes()
        {
            // The custom attributes draw the chat panel and call back through the IChatCanvasOwner
            // members below.
            m_attributes = new ChatComponentAttributes(this);
        }

        /// <summary>
        /// Removes the embedded text box when the component is deleted.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            (m_attributes as ChatComponentAttributes)?.RemoveInputControl();
            base.RemovedFromDocument(document);
        }

        // ---------------- IChatCanvasOwner ----------------
        /// <summary>The chat history shown in the panel.</summary>
        public IReadOnlyList<ChatEntry> ChatEntries => chatEntries;

        public bool ChatBusy => chatBusy;

        /// <summary>Chat panel height.</summary>
        public double ChatPanelHeight => chatPanelHeight;

        /// <summary>Same for the panel width.</summary>
        public double ChatPanelWidth => chatPanelWidth;

        /// <summary>
        /// Stored as double for serialization, handed to drawing code as float.
        /// </summary>
        public float ChatTextSize => (float)chatTextSize;

        /// <summary>Token summary shown in the panel footer.</summary>
        public string ChatFooter => session?.TokenSummary();

        /// <summary>
        /// What the panel header shows next to the spinner while the API call runs
        /// (includes the selected reasoning effort), null when not busy.
        /// </summary>
        public string ChatBusyLabel => chatBusy
            ? StringTable.LookupString851() + (chatEffort == StringTable.LookupString847() || string.IsNullOrEmpty(chatEffort)
                ? StringTable.LookupString847()
                : chatEffort) + StringTable.LookupString852()
            : null;

        /// <summary>
        /// Saves the panel settings and the conversation with the file.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Each key written here is read back in Read under the same string-table key, so
            // changing a key makes older files lose that setting.
            writer.SetBoolean(StringTable.LookupString853(), useOAuth);
            writer.SetString(StringTable.LookupString854(), selectedModel);
            writer.SetString(StringTable.LookupString855(), chatEffort);
            writer.SetInt32(StringTable.LookupString856(), chatMaxIterations);
            writer.SetDouble(StringTable.LookupString857(), chatPanelHeight);
            writer.SetDouble(StringTable.LookupString858(), chatPanelWidth);
            writer.SetDouble(StringTable.LookupString859(), chatTextSize);
            writer.SetString(StringTable.LookupString860(), SerializeEntries());
            writer.SetString(StringTable.LookupString861(), session.ExportHistory());
            return base.Write(writer);
        }

        /// <summary>
        /// Restores the panel settings and the conversation on file open.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each TryGet leaves the field unchanged when the key is absent, so older files keep
            // the defaults.
            reader.TryGetBoolean(StringTable.LookupString853(), ref useOAuth);
            string model = selectedModel;
            // A blank stored model name is ignored, which keeps the default instead of saving an
            // empty choice.
            if (reader.TryGetString(StringTable.LookupString854(), ref model) && !string.IsNullOrWhiteSpace(model))
            {
                selectedModel = model;
            }
            string effort = chatEffort;
            if (reader.TryGetString(StringTable.LookupString855(), ref effort) && !string.IsNullOrWhiteSpace(effort))
            {
                chatEffort = effort;
            }
            int limit = chatMaxIterations;
            // Zero or negative stored limits are ignored, so the default of 20 stays.
            if (reader.TryGetInt32(StringTable.LookupString856(), ref limit) && limit > 0)
            {
                chatMaxIterations = limit;
            }
            // Panel sizes are taken as stored; the 160 and 280 minimums are applied only when
            // SetPanelDimension edits them.
            reader.TryGetDouble(StringTable.LookupString857(), ref chatPanelHeight);
            reader.TryGetDouble(StringTable.LookupString858(), ref chatPanelWidth);
            reader.TryGetDouble(StringTable.LookupString859(), ref chatTextSize);
            // Out-of-range sizes fall back to the default; for example, a stored 50 becomes 6.75.
            if (chatTextSize < 4.0 || chatTextSize > 40.0)
            {
                chatTextSize = 6.75;
            }
            string transcript = string.Empty;
            if (reader.TryGetString(StringTable.LookupString860(), ref transcript))
            {
                // DeserializeEntries clears the list first, so a file that has no transcript key
                // keeps whatever entries are present, while an empty transcript clears them.
                DeserializeEntries(transcript);
            }
            string history = string.Empty;
            if (reader.TryGetString(StringTable.LookupString861(), ref history))
            {
                // The session keeps its own message history for the API. The panel transcript is
                // only what the user sees, so both are restored.
                session.ImportHistory(history);
            }
            // Restarts log tracking so that the next Finish reads session.Log from its start.
            printedCount = 0;
            return base.Read(reader);
        }

        /// <summary>
        /// Role is stored as its enum number cast to double, which matches the `r is double` test
        /// in DeserializeEntries. Images and thinking details are not saved.
        /// </summary>
        string SerializeEntries()
        {
            var list = new List<object>();
            foreach (ChatEntry e in chatEntries)
            {
                list.Add(new Dictionary<string, object>
                {
                    [StringTable.LookupString862()] = (double)(int)e.Role,
                    [StringTable.CachedText447()] = e.Text,
                });
            }
            return MiniJson.Serialize(list);
        }

        void DeserializeEntries(string text)
        {
            // Clearing first means an empty or broken transcript leaves no entries rather than a
            // mix of old and new.
            chatEntries.Clear();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            try
            {
                if (MiniJson.Parse(text) is List<object> list)
                {
                    foreach (object o in list)
                    {
                        // Maps without the text key are skipped. A missing or non-numeric role
                        // becomes 0 cast to ChatRole, and non-string text becomes empty.
                        if (o is Dictionary<string, object> map && map.TryGetValue(StringTable.CachedText447(), out object t))
                        {
                            int role = map.TryGetValue(StringTable.LookupString862(), out object r) && r is double rd ? (int)rd : 0;
                            chatEntries.Add(new ChatEntry((ChatRole)role, t as string ?? string.Empty, null, null));
                        }
                    }
                }
            }
            catch
            {
                // A parse failure discards any entries already added, so the transcript is all or
                // nothing.
                chatEntries.Clear();
            }
        }

        /// <summary>
        /// Places the current model on the canvas below the component.
        /// </summary>
        void PlaceModelCanvas()
        {
            // Returns silently when the component is not in a document or there is no working
            // model.
            GH_Document document = OnPingDocument();
            if (document == null || existing == null)
            {
                return;
            }
            // Places the output 60 units below the component. Without attributes the fallback
            // rectangle gives an origin of (0, 260).
            RectangleF bounds = Attributes?.Bounds ?? new RectangleF(0f, 0f, 200f, 200f);
            PointF origin = new PointF(bounds.X, bounds.Bottom + 60f);
            try
            {
                // The builder's report, or the exception message on failure, becomes a System
                // entry. The layout is not expired here; Finish does that after calling this.
                string report = CanvasBuilder.BuildModelCanvas(document, existing, origin);
                chatEntries.Add(new ChatEntry(ChatRole.System, report, null, null));
            }
            catch (Exception ex)
            {
                chatEntries.Add(new ChatEntry(ChatRole.System, StringTable.LookupString844() + ex.Message, null, null));
            }
        }

        /// <summary>
        /// Builds the current model as components on the canvas below the component.
        /// </summary>
        void PlaceModelComponents()
        {
            // Same guards and placement rules as PlaceModelCanvas, but builds components through
            // ModelConverter.
            GH_Document document = OnPingDocument();
            if (document == null || existing == null)
            {
                return;
            }
            RectangleF bounds = Attributes?.Bounds ?? new RectangleF(0f, 0f, 200f, 200f);
            PointF origin = new PointF(bounds.X, bounds.Bottom + 60f);
            try
            {
                string report = ModelConverter.BuildModelComponents(document, existing, origin);
                chatEntries.Add(new ChatEntry(ChatRole.System, report, null, null));
            }
            catch (Exception ex)
            {
                chatEntries.Add(new ChatEntry(ChatRole.System, StringTable.LookupString845() + ex.Message, null, null));
            }
        }

        /// <summary>
        /// Sends the user's prompt and the pending attachments to Claude; the model tools
        /// read and replace the working model and add created models.
        /// </summary>
        public void ChatSubmit(string text)
        {
            bool hasText = !string.IsNullOrWhiteSpace(text);
            // Nothing happens when there is neither text nor an attachment, or while a previous
            // request is still running.
            if ((!hasText && attachments.Count == 0) || chatBusy)
            {
                return;
            }
            // When the preview guard refuses, the component is re-solved and no request is sent.
            if (!PreviewGuard.EnsureAvailable(this))
            {
                ExpireSolution(true);
                return;
            }
            // An attachment-only submit uses a fixed prompt from the string table.
            string prompt = hasText ? text.Trim() : StringTable.LookupString863();
            // A copy, so emptying the pending list below does not change what the worker thread
            // sends.
            var parts = attachments.Count > 0 ? new List<ChatAttachment>(attachments) : null;
            System.Drawing.Image image = null;
            if (parts != null)
            {
                // Only the first image that has data gets a thumbnail on the user entry.
                ChatAttachment imageAttachment = parts.FirstOrDefault(a => a.Kind == StringTable.LookupString870() && !string.IsNullOrEmpty(a.Base64));
                if (imageAttachment != null)
                {
                    image = MakeThumbnail(imageAttachment);
                }
                // ReferenceEquals against a null imageAttachment matches nothing, so every part is
                // then listed. For example, with two images and one PDF, the first image is shown
                // and the other two are named in a System entry.
                List<string> others = parts.Where(a => !ReferenceEquals(a, imageAttachment))
                    .Select(a => a.Name).ToList();
                if (others.Count > 0)
                {
                    chatEntries.Add(new ChatEntry(ChatRole.System,
                        StringTable.LookupString864() + string.Join(StringTable.TextValue226(), others), null, null));
                }
                attachments.Clear();
            }
            chatEntries.Add(new ChatEntry(ChatRole.User, prompt, image, null));
            // Set before the task starts, so a second submit is refused and the panel shows its
            // busy label at once.
            chatBusy = true;
            Attributes?.ExpireLayout();
            Instances.RedrawCanvas();
            // Settings are captured now, so menu changes made during the call do not affect this
            // request.
            string apiKey = lastApiKey, model = chatModel, effort = chatEffort;
            int limit = chatMaxIterations;
            Task.Run(delegate
            {
                ChatRole role;
                string replyText;
                try
                {
                    // A missing key is thrown so the catch below turns it into a System entry in
                    // the panel.
                    if (string.IsNullOrWhiteSpace(apiKey))
                    {
                        throw new InvalidOperationException(StringTable.MissingApiKeyText());
                    }
                    // The tools get closures over this component: a getter and setter for the
                    // working model, an adder that locks producedModels because SolveInstance
                    // reads it on the UI thread, the current input models, and the two placement
                    // flags.
                    List<ChatTool> tools = ModelChatTools.Create(
                        () => existing,
                        m => existing = m,
                        m =>
                        {
                            lock (producedModels)
                            {
                                producedModels.Add(m);
                            }
                        },
                        () => currentModels,
                        () => analysisRequested = true,
                        () => checkRequested = true);
                    // A blank model name or effort falls back to the string-table defaults, and
                    // MaxIterations is at least 1 even if the limit is 0.
                    var options = new ChatOptions
                    {
                        ApiKey = apiKey,
                        UseOAuth = useOAuth,
                        Model = string.IsNullOrWhiteSpace(model) ? StringTable.LookupString846() : model.Trim(),
                        SystemPrompt = SystemPrompt,
                        Effort = string.IsNullOrWhiteSpace(effort) ? StringTable.LookupString847() : effort,
                        MaxIterations = Math.Max(1, limit),
                    };
                    // Blocks this worker thread for the whole exchange, including any tool calls
                    // the tools above perform.
                    string reply = session.Send(prompt, parts, tools, options);
                    role = ChatRole.Assistant;
                    // A blank reply is replaced by a placeholder, so the assistant entry always
                    // has text.
                    replyText = string.IsNullOrWhiteSpace(reply) ? StringTable.EmptyReplyText() : reply;
                }
                catch (Exception ex)
                {
                    role = ChatRole.System;
                    replyText = StringTable.ChatErrorPrefix() + ex.Message;
                }

                // Runs on the UI thread once the reply is in. It moves every panel and output
                // change made by this request onto that thread.
                void Finish()
                {
                    List<string> usefulLog = session.Log
                        .Skip(printedCount)
                        .ToList();
                    printedCount = session.Log.Count;
                    var logLines = new List<string>();
                    // Sends each run of plain log lines through ChatLog.Collapse as one batch, so
                    // each thinking entry keeps its place between those runs.
                    void FlushLogLines()
                    {
                        if (logLines.Count == 0)
                        {
                            return;
                        }
                        foreach (string collapsed in ChatLog.Collapse(logLines))
                        {
                            chatEntries.Add(new ChatEntry(ChatRole.System, collapsed, null, null));
                        }
                        logLines.Clear();
                    }
                    foreach (string line in usefulLog)
                    {
                        // Lines with the thinking prefix become Thinking entries: a one-line
                        // summary as text and the full thought as detail. All other lines, null
                        // included, are batched.
                        if (line != null && line.StartsWith(StringTable.ThinkingLinePrefix(), StringComparison.Ordinal))
                        {
                            FlushLogLines();
                            string thought = line.Substring(StringTable.ThinkingLinePrefix().Length).Trim();
                            chatEntries.Add(new ChatEntry(ChatRole.Thinking, SummarizeThinking(thought), null, thought));
                        }
                        else
                        {
                            logLines.Add(line);
                        }
                    }
                    FlushLogLines();
                    // The reply is added after the log entries, so it appears last in the panel.
                    chatEntries.Add(new ChatEntry(role, replyText, null, null));
                    // Cleared before placement and re-solving, so SolveInstance below sets the
                    // normal message instead of the busy one.
                    chatBusy = false;
                    // Each flag is consumed once. Placement uses the working model as the tools
                    // left it and adds its report to the transcript.
                    if (analysisRequested)
                    {
                        analysisRequested = false;
                        PlaceModelCanvas();
                    }
                    if (checkRequested)
                    {
                        checkRequested = false;
                        PlaceModelComponents();
                    }
                    // The Model output then carries a new object rather than the one the tools
                    // held during the call.
                    if (existing != null)
                    {
                        existing = existing.ShallowClone();
                    }
                    Attributes?.ExpireLayout();
                    ExpireSolution(true);
                    Instances.RedrawCanvas();
                }

                try
                {
                    // If marshalling to the UI thread throws, Finish runs directly on the worker
                    // thread instead.
                    Rhino.RhinoApp.InvokeOnUiThread(new Action(Finish));
                }
                catch
                {
                    Finish();
                }
            });
        }

        /// <summary>
        /// One-line summary of a thinking block for the panel.
        /// </summary>
        static string SummarizeThinking(string text)
        {
            // Blank thinking gets a fixed placeholder.
            if (string.IsNullOrWhiteSpace(text))
            {
                return StringTable.LookupString865();
            }
            // Flattens the text by replacing two string-table strings with a third, then trims the
            // result.
            string flat = text.Replace(StringTable.TextValue256(), StringTable.TextValue142())
                .Replace(StringTable.TextValue251(), StringTable.TextValue142()).Trim();
            // Cuts at the first delimiter only when it lies between index 9 and 79 and keeps the
            // delimiter; for example, a delimiter at index 40 keeps 41 characters. A delimiter at
            // index 5 is ignored, and the whole text is kept.
            int end = flat.IndexOf(StringTable.LookupString866(), StringComparison.Ordinal);
            string summary = end > 8 && end < 80 ? flat.Substring(0, end + 1) : flat;
            // Caps the summary at 71 characters plus a suffix; for example, a 100-character text
            // becomes its first 71 characters, trimmed, plus the suffix.
            if (summary.Length > 72)
            {
                summary = summary.Substring(0, 71).TrimEnd() + StringTable.LookupString867();
            }
            return summary;
        }

        /// <summary>
        /// Makes a small thumbnail of an image attachment (base64 -> bitmap) for
        /// display in the chat. null when it fails.
        /// </summary>
        static System.Drawing.Image MakeThumbnail(ChatAttachment attachment)
        {
            try
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(attachment.Base64)))
                using (System.Drawing.Image src = System.Drawing.Image.FromStream(stream))
                {
                    // Fits the longer side into 320 pixels and never enlarges. For example,
                    // 1280×640 gives s = 0.25 and a 320×160 thumbnail; truncation is floored at 1
                    // pixel.
                    double s = Math.Min(1.0, 320.0 / Math.Max(src.Width, src.Height));
                    var thumb = new Bitmap(Math.Max(1, (int)(src.Width * s)), Math.Max(1, (int)(src.Height * s)));
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, thumb.Width, thumb.Height);
                    }
                    return thumb;
                }
            }
            catch
            {
                // Any decoding or drawing failure yields null, and the user entry is then shown
                // without an image.
                return null;
            }
        }

        // ---------------- attachments ----------------
        static readonly string[] imageExtensions =
        {
            StringTable.CachedText656(), StringTable.LookupString950(), StringTable.LookupString951(),
            StringTable.LookupString881(), StringTable.LookupString882(), StringTable.LookupString883()
        };
        /// <summary>
        /// Both lists are compared with the lowercased FileInfo.Extension, which includes the
        /// leading dot.
        /// </summary>
        static readonly string[] textExtensions =
        {
            StringTable.LookupString952(), StringTable.LookupString953(), StringTable.LookupString954(),
            StringTable.LookupString955(), StringTable.LookupString956(), StringTable.LookupString957(),
            StringTable.LookupString958(), StringTable.LookupString959(), StringTable.LookupString960(),
            StringTable.LookupString961(), StringTable.LookupString962(), StringTable.LookupString963(),
            StringTable.LookupString964(), StringTable.LookupString965(), StringTable.LookupString966(),
            StringTable.LookupString967(), StringTable.LookupString968(), StringTable.LookupString969()
        };

        /// <summary>
        /// Attach files as chat attachments: images and PDFs are sent base64-encoded,
        /// text files as text.
        /// </summary>
        public void ChatAttachFiles(string[] paths)
        {
            // A null array is ignored. Each path is handled on its own, so one failure becomes a
            // System entry and the remaining files are still processed.
            if (paths == null)
            {
                return;
            }
            foreach (string path in paths)
            {
                try
                {
                    // Missing paths are skipped without a message.
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    var info = new FileInfo(path);
                    string ext = info.Extension.ToLowerInvariant();
                    string name = info.Name;
                    // The size check comes first, so an oversized file is never read, whatever its
                    // type; for example, a 30 MB image is refused.
                    if (info.Length > MaxAttachmentBytes)
                    {
                        chatEntries.Add(new ChatEntry(ChatRole.System,
                            StringTable.LookupString868() + name + StringTable.LookupString869(), null, null));
                    }
                    else if (imageExtensions.Contains(ext))
                    {
                        // Images are read whole and sent base64-encoded, with the media type
                        // mapped from the extension.
                        attachments.Add(new ChatAttachment
                        {
                            Name = name,
                            Kind = StringTable.LookupString870(),
                            MediaType = ImageMediaType(ext),
                            Base64 = Convert.ToBase64String(File.ReadAllBytes(path)),
                        });
                    }
                    else if (ext == StringTable.LookupString871())
                    {
                        attachments.Add(new ChatAttachment
                        {
                            Name = name,
                            Kind = StringTable.LookupString872(),
                            MediaType = StringTable.LookupString873(),
                            Base64 = Convert.ToBase64String(File.ReadAllBytes(path)),
                        });
                    }
                    else if (textExtensions.Contains(ext) || LooksLikeText(path))
                    {
                        attachments.Add(new ChatAttachment { Name = name, Kind = StringTable.LookupString874(), Text = File.ReadAllText(path) });
                    }
                    else
                    {
                        // Anything else is refused, and the message names the extension.
                        chatEntries.Add(new ChatEntry(ChatRole.System,
                            StringTable.LookupString868() + name + StringTable.LookupString875() + ext + StringTable.LookupString876(), null, null));
                    }
                }
                catch (Exception e)
                {
                    chatEntries.Add(new ChatEntry(ChatRole.System, StringTable.LookupString877() + e.Message, null, null));
                }
            }
            // Refreshes once after the loop, even when no file was added.
            PanelAttachmentsChanged();
        }

        /// <summary>
        /// Adds the clipboard image as an attachment.
        /// </summary>
        public void ChatAttachImage(System.Drawing.Image image)
        {
            // A null image is ignored; the panel is not refreshed.
            if (image == null)
            {
                return;
            }
            try
            {
                using (var ms = new MemoryStream())
                {
                    // Every clipboard image is re-encoded as PNG. The name uses count + 1, so with
                    // two pending attachments the new one is numbered 3; names can repeat after
                    // removals.
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    attachments.Add(new ChatAttachment
                    {
                        Name = StringTable.LookupString878() + (attachments.Count + 1) + StringTable.CachedText656(),
                        Kind = StringTable.LookupString870(),
                        MediaType = StringTable.LookupString879(),
                        Base64 = Convert.ToBase64String(ms.ToArray()),
                    });
                }
            }
            catch (Exception e)
            {
                // Encoding errors become a System entry, and the refresh below still runs.
                chatEntries.Add(new ChatEntry(ChatRole.System, StringTable.LookupString880() + e.Message, null, null));
            }
            PanelAttachmentsChanged();
        }

        /// <summary>
        /// Shared refresh after the pending list changes: relayout the panel, re-solve and repaint.
        /// </summary>
        void PanelAttachmentsChanged()
        {
            Attributes?.ExpireLayout();
            ExpireSolution(true);
            Instances.RedrawCanvas();
        }

        /// <summary>Pending attachments by name (panel strip labels).</summary>
        public IReadOnlyList<string> ChatPendingAttachments =>
            attachments.ConvertAll(a => a.Name);

        /// <summary>
        /// Thumbnail of an image attachment for the input strip (null otherwise).
        /// </summary>
        public System.Drawing.Image ChatPendingThumbnail(int index)
        {
            // Out-of-range indexes, non-image kinds and images without data return null rather
            // than throwing.
            if (index < 0 || index >= attachments.Count)
            {
                return null;
            }
            ChatAttachment a = attachments[index];
            if (a == null || a.Kind != StringTable.LookupString870() || string.IsNullOrEmpty(a.Base64))
            {
                return null;
            }
            // Each attachment object is decoded at most once; later paints reuse the cached
            // bitmap.
            if (pendingThumbs.TryGetValue(a, out System.Drawing.Image cached))
            {
                return cached;
            }
            try
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(a.Base64)))
                using (System.Drawing.Image src = System.Drawing.Image.FromStream(stream))
                {
                    // Strip thumbnails fit 220 pixels and use rounding, unlike the 320-pixel
                    // truncating thumbnail in MakeThumbnail. For example, 1000×333 gives s = 0.22
                    // and 220×73.
                    double s = Math.Min(1.0, 220.0 / Math.Max(src.Width, src.Height));
                    int w = Math.Max(1, (int)Math.Round(src.Width * s));
                    int h = Math.Max(1, (int)Math.Round(src.Height * s));
                    var thumb = new Bitmap(w, h);
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, w, h);
                    }
                    // Reached only after TryGetValue missed, so this Add does not meet an existing
                    // key for the same attachment.
                    pendingThumbs.Add(a, thumb);
                    return thumb;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes one pending attachment.
        /// </summary>
        public void ChatRemoveAttachment(int index)
        {
            if (index < 0 || index >= attachments.Count)
            {
                return;
            }
            // Dropping the list's reference also lets the weak-table thumbnail for this attachment
            // be collected.
            attachments.RemoveAt(index);
            Attributes?.ExpireLayout();
            ExpireSolution(true);
            Instances.RedrawCanvas();
        }

        /// <summary>
        /// Maps the lowercased image extension to a media type; an extension not matched here gets
        /// the final default.
        /// </summary>
        static string ImageMediaType(string ext)
        {
            if (ext == StringTable.CachedText656())
            {
                return StringTable.LookupString879();
            }
            if (ext == StringTable.LookupString881())
            {
                return StringTable.LookupString884();
            }
            if (ext == StringTable.LookupString882())
            {
                return StringTable.LookupString885();
            }
            if (ext == StringTable.LookupString883())
            {
                return StringTable.LookupString886();
            }
            return StringTable.LookupString887();
        }

        /// <summary>
        /// Content sniff for unknown files: no NUL bytes in the first 8 KB = text.
        /// </summary>
        static bool LooksLikeText(string path)
        {
            // Reads at most the first 8192 bytes. An empty file gives n = 0, IndexOf returns -1,
            // and the file counts as text.
            try
            {
                using (var fs = File.OpenRead(path))
                {
                    int n = (int)Math.Min(8192, fs.Length);
                    var buf = new byte[n];
                    fs.Read(buf, 0, n);
                    return Array.IndexOf(buf, (byte)0, 0, n) < 0;
                }
            }
            catch
            {
                // A file that cannot be opened is treated as not text, so ChatAttachFiles refuses
                // it.
                return false;
            }
        }

        /// <summary>
        /// Several items are enabled only when they apply: copy-reply needs an assistant entry,
        /// copy-all needs any entry, and placement needs a working model.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString888(), OnShowCacheSummary);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString889(), OnCopyLastReply,
                chatEntries.Any(en => en.Role == ChatRole.Assistant));
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString890(), OnCopyAll, chatEntries.Count > 0);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString891(), OnPlaceModelCanvas, existing != null);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString892(), OnPlaceModelComponents, existing != null);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString893(), OnAttachFiles);
            if (attachments.Count > 0)
            {
                GH_DocumentObject.Menu_AppendItem(menu,
                    StringTable.LookupString894() + attachments.Count + StringTable.LookupString895(),
                    OnClearPending);
            }
            GH_DocumentObject.Menu_AppendSeparator(menu);
            var oauthItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString896(), OnToggleOAuth, true, useOAuth);
            oauthItem.ToolTipText = StringTable.LookupString897();
            ToolStripMenuItem modelItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString898());
            // Each item sets selectedModel and re-solves, and SolveInstance then recomputes
            // chatModel, unless the ChatModel input overrides it.
            foreach ((string label, string value) in new[]
            {
                (StringTable.LookupString899(), StringTable.LookupString900()),
                (StringTable.LookupString901(), StringTable.LookupString902()),
                (StringTable.LookupString903(), StringTable.LookupString904()),
                (StringTable.LookupString905(), StringTable.LookupString906()),
                (StringTable.LookupString907(), StringTable.LookupString846()),
            })
            {
                string model = value;
                GH_DocumentObject.Menu_AppendItem(modelItem.DropDown, label, (s, a) =>
                {
                    selectedModel = model;
                    ExpireSolution(true);
                }, true, selectedModel == model);
            }
            GH_DocumentObject.Menu_AppendSeparator(modelItem.DropDown);
            ToolStripItem modelTooltip = GH_DocumentObject.Menu_AppendItem(modelItem.DropDown, StringTable.LookupString908());
            modelTooltip.Enabled = false;
            // The chosen effort is stored and saved. It is used by the next submit and shown in
            // ChatBusyLabel.
            ToolStripMenuItem effortItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString909());
            foreach ((string label, string value) in new[] {
                    (StringTable.LookupString910(), StringTable.LookupString847()),
                    (StringTable.LookupString911(), StringTable.LookupString912()),
                    (StringTable.LookupString913(), StringTable.LookupString914()),
                    (StringTable.LookupString915(), StringTable.LookupString916()),
                    (StringTable.LookupString917(), StringTable.LookupString918())
                })
            {
                string effort = value;
                GH_DocumentObject.Menu_AppendItem(effortItem.DropDown, label, (s, a) =>
                {
                    chatEffort = effort;
                    ExpireSolution(true);
                }, true, chatEffort == effort);
            }
            ToolStripMenuItem iterationsItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString919());
            // Fixed iteration limits. The current limit is checked only when it equals one of
            // these values.
            foreach (int iterations in new[] { 12, 20, 40, 80, 150 })
            {
                int count = iterations;
                GH_DocumentObject.Menu_AppendItem(iterationsItem.DropDown, count.ToString(), (s, a) =>
                {
                    chatMaxIterations = count;
                    ExpireSolution(true);
                }, true, chatMaxIterations == count);
            }
            ToolStripItem iterationsTooltip = GH_DocumentObject.Menu_AppendItem(iterationsItem.DropDown, StringTable.LookupString920());
            iterationsTooltip.Enabled = false;
            GH_DocumentObject.Menu_AppendSeparator(menu);
            ToolStripMenuItem sizeItem = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString921());
            // The item whose size is within 0.01 of the stored size is shown checked. A change
            // relayouts the panel before re-solving.
            foreach ((string label, double value) in new[]
            {
                (StringTable.LookupString922(), 6.75), (StringTable.LookupString913(), 9.0),
                (StringTable.LookupString923(), 12.0), (StringTable.LookupString924(), 15.0)
            })
            {
                double size = value;
                string title = label + StringTable.TextValue13() + size.ToString(StringTable.TextValue117()) + StringTable.LookupString925();
                GH_DocumentObject.Menu_AppendItem(sizeItem.DropDown, title, (s, a) =>
                {
                    chatTextSize = size;
                    Attributes?.ExpireLayout();
                    ExpireSolution(true);
                }, true, Math.Abs(chatTextSize - size) < 0.01);
            }
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Menu labels show the current size. Height is floored at 160 and width at 280 when
            // edited.
            GH_DocumentObject.Menu_AppendItem(menu,
                StringTable.LookupString926() + chatPanelHeight.ToString(StringTable.TextValue137()) + StringTable.CachedText646(),
                (s, a) => SetPanelDimension(StringTable.LookupString974(), ref chatPanelHeight, 160.0));
            GH_DocumentObject.Menu_AppendItem(menu,
                StringTable.LookupString927() + chatPanelWidth.ToString(StringTable.TextValue137()) + StringTable.CachedText646(),
                (s, a) => SetPanelDimension(StringTable.LookupString975(), ref chatPanelWidth, 280.0));
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, StringTable.LookupString928(), OnClear);
        }

        /// <summary>
        /// Writes through ref to the given field. The undo record is made before the change, and
        /// the value is clamped, so entering 100 for height stores 160. Only layout and a repaint
        /// follow, because size affects drawing only.
        /// </summary>
        void SetPanelDimension(string title, ref double stored, double minimum)
        {
            double value = stored;
            if (Rhino.UI.Dialogs.ShowNumberBox(StringTable.TextValue249(),
                    string.Concat(StringTable.LookupString929(), title, StringTable.LookupString930()), ref value))
            {
                RecordUndoEvent(string.Concat(StringTable.LookupString931(), title));
                stored = Math.Max(minimum, value);
                Attributes?.ExpireLayout();
                Instances.RedrawCanvas();
            }
        }

        /// <summary>
        /// Dialog errors are swallowed, so a failing summary just shows nothing.
        /// </summary>
        void OnShowCacheSummary(object sender, EventArgs e)
        {
            try
            {
                Rhino.UI.Dialogs.ShowMessage(session.CacheSummary(), StringTable.LookupString970());
            }
            catch
            {
            }
        }

        void OnCopyLastReply(object sender, EventArgs e)
        {
            // Copies the newest assistant text; clipboard failures are ignored.
            ChatEntry last = chatEntries.LastOrDefault(en => en.Role == ChatRole.Assistant);
            if (last != null)
            {
                try
                {
                    Clipboard.SetText(last.Text);
                }
                catch
                {
                }
            }
        }

        void OnCopyAll(object sender, EventArgs e)
        {
            // Joins every entry with a role label. System and Thinking entries share the same
            // third label.
            string all = string.Join(StringTable.TextValue243(), chatEntries.Select(en =>
                (en.Role == ChatRole.User
                    ? StringTable.UserLabel()
                    : en.Role == ChatRole.Assistant ? StringTable.AssistantLabel() : StringTable.TextValue248()) + en.Text));
            if (all.Length > 0)
            {
                try
                {
                    Clipboard.SetText(all);
                }
                catch
                {
                }
            }
        }

        void OnPlaceModelCanvas(object sender, EventArgs e)
        {
            PlaceModelCanvas();
        }

        void OnPlaceModelComponents(object sender, EventArgs e)
        {
            PlaceModelComponents();
        }

        void OnAttachFiles(object sender, EventArgs e)
        {
            // The dialog is disposed after use; the files go through the same ChatAttachFiles
            // checks as other attachments.
            using (var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Title = StringTable.LookupString971(),
                Filter = StringTable.LookupString972(),
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    ChatAttachFiles(dialog.FileNames);
                }
            }
        }

        /// <summary>
        /// Clearing pending attachments leaves a System note in the transcript.
        /// </summary>
        void OnClearPending(object sender, EventArgs e)
        {
            attachments.Clear();
            chatEntries.Add(new ChatEntry(ChatRole.System, StringTable.LookupString973(), null, null));
            Attributes?.ExpireLayout();
            ExpireSolution(true);
        }

        void OnToggleOAuth(object sender, EventArgs e)
        {
            useOAuth = !useOAuth;
            ExpireSolution(true);
        }

        /// <summary>
        /// Resets the session, transcript, working model, produced models, pending attachments and
        /// log tracking; the settings are kept.
        /// </summary>
        void OnClear(object sender, EventArgs e)
        {
            session.Reset();
            chatEntries.Clear();
            existing = null;
            lock (producedModels)
            {
                producedModels.Clear();
            }
            attachments.Clear();
            printedCount = 0;
            chatBusy = false;
            Attributes?.ExpireLayout();
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The model and geometry inputs are optional lists. The API key is a required list
            // whose items are joined in SolveInstance. The chat model name is an optional item
            // that defaults to empty.
            iModel = pManager.AddGenericParameter(StringTable.TextValue100(), StringTable.TextValue171(), StringTable.LookupString932(), GH_ParamAccess.list);
            pManager[iModel].Optional = true;
            iGeometry = pManager.AddGeometryParameter(StringTable.TextValue81(), StringTable.CachedText496(), StringTable.LookupString933(), GH_ParamAccess.list);
            pManager[iGeometry].Optional = true;
            iApiKey = pManager.AddTextParameter(StringTable.LookupString934(), StringTable.CachedText380(), StringTable.LookupString935(), GH_ParamAccess.list);
            iChatModel = pManager.AddTextParameter(StringTable.LookupString936(), StringTable.LookupString937(), StringTable.LookupString938(), GH_ParamAccess.item, string.Empty);
            pManager[iChatModel].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Response and Model are single items, Models collects every model the tools produced,
            // and Log is the full session log.
            oResponse = pManager.AddTextParameter(StringTable.LookupString939(), StringTable.CachedText471(), StringTable.LookupString940(), GH_ParamAccess.item);
            oModel = pManager.AddGenericParameter(StringTable.TextValue100(), StringTable.TextValue171(), StringTable.LookupString941(), GH_ParamAccess.item);
            oModels = pManager.AddGenericParameter(StringTable.LookupString942(), StringTable.CachedText612(), StringTable.LookupString943(), GH_ParamAccess.list);
            oLog = pManager.AddTextParameter(StringTable.LookupString944(), StringTable.CachedText392(), StringTable.LookupString945(), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // When the preview guard refuses, no outputs are set for this solve.
            if (!PreviewGuard.EnsureAvailable(this))
            {
                return;
            }
            var prevGoo = new List<IGH_Goo>();
            da.GetDataList(iModel, prevGoo);
            // Non-model items and null values are dropped, and the list is replaced on every
            // solve.
            currentModels = prevGoo.Select(g => (g as GH_Model)?.Value).Where(m => m != null).ToList();
            // This local shadows the field. Only the first input model seeds the chat.
            StructuralModel existing = currentModels.FirstOrDefault();

            // No model supplied: generate one from the geometry input.
            if (existing == null)
            {
                var geoGoo = new List<IGH_GeometricGoo>();
                da.GetDataList(iGeometry, geoGoo);
                List<GeometryBase> geoms = geoGoo
                    .Select(goo => goo?.ScriptVariable() as GeometryBase)
                    .Where(gb => gb != null)
                    .ToList();

                // Geometry is converted only when no model was given, using the active document's
                // tolerance or 0.001 when there is no document.
                if (geoms.Count > 0)
                {
                    double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
                    existing = GeometryModelConverter.ToModel(geoms, null, tol);
                    currentModels = new List<StructuralModel> { existing };
                }
            }

            var keyInput = new List<string>();
            da.GetDataList(iApiKey, keyInput);
            // All key items are joined, then every whitespace character is removed, so a key split
            // across lines or padded with spaces still works.
            string apiKey = string.Concat(string.Join(StringTable.TextValue62(), keyInput).Where(ch => !char.IsWhiteSpace(ch)));
            string modelName = string.Empty;
            da.GetData(iChatModel, ref modelName);
            lastApiKey = apiKey;
            // Warns only when a key is present, OAuth is off, and the key lacks the expected
            // prefix (case-insensitive).
            if (apiKey.Length > 0 && !useOAuth && !apiKey.StartsWith(StringTable.LookupString946(), StringComparison.OrdinalIgnoreCase))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LookupString947());
            }
            // A non-blank ChatModel input overrides the menu selection for this solve.
            chatModel = string.IsNullOrWhiteSpace(modelName) ? selectedModel : modelName.Trim();
            // The field is seeded only while it is null, so later input changes do not replace a
            // model the chat has edited; a shallow clone is stored rather than the input object.
            if (this.existing == null && existing != null)
            {
                this.existing = existing.ShallowClone();
            }
            // Reply becomes the output: last model reply in the transcript.
            string answer = chatEntries.LastOrDefault(en => en.Role == ChatRole.Assistant)?.Text ?? string.Empty;
            da.SetData(oResponse, answer);
            if (this.existing != null)
            {
                da.SetData(oModel, new GH_Model(this.existing));
            }
            // Locked because the tools add to this list from the worker thread. Models is left
            // empty until something is produced.
            lock (producedModels)
            {
                if (producedModels.Count > 0)
                {
                    da.SetDataList(oModels, producedModels.Select(m => new GH_Model(m)));
                }
            }

            // Outputs the whole session log, including lines already shown in the panel.
            da.SetDataList(oLog, session.Log);
            // While a request runs, the busy message wins and the user-message count is skipped.
            if (chatBusy)
            {
                Message = StringTable.TextValue246();
                return;
            }
            int userMessages = chatEntries.Count(en => en.Role == ChatRole.User);
            // The message shows the number of user prompts, or nothing when there are none.
            Message = userMessages > 0 ? userMessages + StringTable.LookupString948() : null;
        }
    }
}
