#pragma warning disable

namespace Localization
{
    // Texts of the model chat: GH_ModelChat, its canvas panel ChatComponentAttributes,
    // and the canvas builders ModelConverter and CanvasBuilder reached from its menu.
    internal partial class StringTable
    {
        // Numbered texts shared with other components.
        public static string TextValue13() => " (";

        // GH_ModelChat: component, parameters and settings.
        public static string TextValue249() => "Model Chat";
        public static string LookupString848() => "Chat";
        public static string LookupString849() => "Talk with Claude about the structural model: it reads, builds and edits the model through the model tools.";
        public static string LookupString850() => "faedc660-b74e-4605-99ae-fada42ff4350";
        public static string TextValue247() => "model_chat.png";
        public static string LookupString846() => "claude-sonnet-4-7";
        public static string LookupString847() => "high";
        public static string LookupString946() => "sk-ant-";
        public static string LookupString947() => "The API key should start with \"sk-ant-\"; for a subscription token switch on \"Use OAuth token\" in the menu.";
        public static string LookupString948() => " prompt(s)";
        public static string LookupString949() => "You are a structural engineer working inside Grasshopper with the Valdelio plug-in. "
            + "The user's structural model is reached only through the tools: read it before you change it, change it only through them, "
            + "and report what you did in a few short sentences. Units are metres, kilonewtons and megapascals unless the model says otherwise.";
        public static string LookupString932() => "Models to talk about; the first is the working model the tools edit";
        public static string LookupString933() => "Geometry turned into a working model when no model is connected";
        public static string LookupString934() => "API Key";
        public static string LookupString935() => "Anthropic API key (or OAuth token with \"Use OAuth token\"); not saved with the file";
        public static string LookupString936() => "Chat Model";
        public static string LookupString937() => "CM";
        public static string LookupString938() => "Claude model id; empty uses the model chosen in the menu";
        public static string LookupString939() => "Response";
        public static string LookupString940() => "Claude's last reply";
        public static string LookupString941() => "The working model as the chat left it";
        public static string LookupString942() => "Models";
        public static string LookupString943() => "Models the chat tools created (extracted or compared parts)";
        public static string LookupString944() => "Log";
        public static string LookupString945() => "Tool calls and their results";
        public static string LookupString853() => "ChatUseOAuth";
        public static string LookupString854() => "ChatModel";
        public static string LookupString855() => "ChatEffort";
        public static string LookupString856() => "ChatMaxIterations";
        public static string LookupString857() => "ChatPanelHeight";
        public static string LookupString858() => "ChatPanelWidth";
        public static string LookupString859() => "ChatTextSize";
        public static string LookupString860() => "ChatTranscript";
        public static string LookupString861() => "ChatSession";
        public static string LookupString862() => "r";

        // GH_ModelChat: chat turns, attachments and messages.
        public static string LookupString851() => "Claude is working (";
        public static string LookupString852() => " effort)…";
        public static string TextValue246() => "Working…";
        public static string LookupString863() => "Please look at the attached files.";
        public static string LookupString864() => "Attached: ";
        public static string LookupString865() => "Thinking";
        public static string LookupString866() => ". ";
        public static string LookupString868() => "Skipped ";
        public static string LookupString869() => ": larger than 24 MB.";
        public static string LookupString875() => ": files of type ";
        public static string LookupString876() => " can't be attached.";
        public static string LookupString877() => "Could not attach a file: ";
        public static string LookupString878() => "clipboard-";
        public static string LookupString880() => "Could not attach the clipboard image: ";
        public static string LookupString870() => "image";
        public static string LookupString871() => ".pdf";
        public static string LookupString872() => "document";
        public static string LookupString873() => "application/pdf";
        public static string LookupString874() => "text";
        public static string LookupString879() => "image/png";
        public static string LookupString950() => ".jpg";
        public static string LookupString951() => ".jpeg";
        public static string LookupString881() => ".gif";
        public static string LookupString882() => ".webp";
        public static string LookupString883() => ".bmp";
        public static string LookupString884() => "image/gif";
        public static string LookupString885() => "image/webp";
        public static string LookupString886() => "image/bmp";
        public static string LookupString887() => "image/jpeg";
        public static string LookupString952() => ".txt";
        public static string LookupString953() => ".md";
        public static string LookupString954() => ".csv";
        public static string LookupString955() => ".tsv";
        public static string LookupString956() => ".json";
        public static string LookupString957() => ".xml";
        public static string LookupString959() => ".yml";
        public static string LookupString960() => ".ini";
        public static string LookupString961() => ".log";
        public static string LookupString962() => ".cs";
        public static string LookupString963() => ".py";
        public static string LookupString964() => ".js";
        public static string LookupString965() => ".html";
        public static string LookupString966() => ".e2k";
        public static string LookupString967() => ".yaml";
        public static string LookupString968() => ".ifc";
        public static string LookupString969() => ".ghx";
        public static string MissingApiKeyText() => "No API key: connect one to the API Key input.";
        public static string EmptyReplyText() => "(no reply)";
        public static string ChatErrorPrefix() => "Error: ";
        public static string ThinkingLinePrefix() => "thinking: ";
        public static string UserLabel() => "You: ";
        public static string AssistantLabel() => "Claude: ";
        public static string LookupString844() => "Could not place the model canvas: ";
        public static string LookupString845() => "Could not place the model components: ";

        // GH_ModelChat: menu.
        public static string LookupString888() => "Prompt cache summary";
        public static string LookupString970() => "Prompt cache";
        public static string LookupString889() => "Copy last reply";
        public static string LookupString890() => "Copy conversation";
        public static string LookupString891() => "Place model canvas";
        public static string LookupString892() => "Place model components";
        public static string LookupString893() => "Attach files…";
        public static string LookupString894() => "Clear ";
        public static string LookupString895() => " pending attachment(s)";
        public static string LookupString971() => "Attach files to the chat";
        public static string LookupString972() => "Images, PDF and text|*.png;*.jpg;*.jpeg;*.gif;*.webp;*.bmp;*.pdf;*.txt;*.md;*.csv;*.json;*.xml;*.e2k;*.s2k;*.ifc|All files|*.*";
        public static string LookupString973() => "Pending attachments cleared.";
        public static string LookupString896() => "Use OAuth token";
        public static string LookupString897() => "Send the key as an OAuth bearer token (Claude subscription) instead of an API key";
        public static string LookupString898() => "Model";
        public static string LookupString899() => "Claude Opus 4.7";
        public static string LookupString900() => "claude-opus-4-7";
        public static string LookupString901() => "Claude Opus 4.6";
        public static string LookupString902() => "claude-opus-4-6";
        public static string LookupString903() => "Claude Sonnet 4.6";
        public static string LookupString904() => "claude-sonnet-4-6";
        public static string LookupString905() => "Claude Haiku 4.5";
        public static string LookupString906() => "claude-haiku-4-5";
        public static string LookupString907() => "Claude Sonnet 4.7 (default)";
        public static string LookupString908() => "A model id on the Chat Model input overrides this choice";
        public static string LookupString909() => "Effort";
        public static string LookupString910() => "High (default)";
        public static string LookupString911() => "Low";
        public static string LookupString912() => "low";
        public static string LookupString913() => "Medium";
        public static string LookupString914() => "medium";
        public static string LookupString915() => "Extra high";
        public static string LookupString916() => "xhigh";
        public static string LookupString917() => "Max";
        public static string LookupString918() => "max";
        public static string LookupString919() => "Tool rounds per prompt";
        public static string LookupString920() => "Requests to Claude before a prompt stops";
        public static string LookupString921() => "Text size";
        public static string LookupString922() => "Small";
        public static string LookupString923() => "Large";
        public static string LookupString924() => "Extra large";
        public static string LookupString925() => " pt)";
        public static string LookupString926() => "Panel height: ";
        public static string LookupString927() => "Panel width: ";
        public static string LookupString974() => "height";
        public static string LookupString975() => "width";
        public static string LookupString929() => "Chat panel ";
        public static string LookupString930() => " in canvas pixels:";
        public static string LookupString931() => "Resize chat panel ";
        public static string LookupString928() => "Clear conversation";

        // ChatComponentAttributes: fonts, placeholders and the panel's text.
        public static string TextValue258() => "Segoe UI Variable Display";
        public static string TextValue238() => "Arial";
        public static string TextValue259() => "Tahoma";
        public static string TextValue240() => "Microsoft Sans Serif";
        public static string TextValue241() => "▸ ";
        public static string TextValue242() => "▾ ";
        public static string TextValue243() => "\n\n";
        public static string TextValue244() => "Ask Claude to build, check or change the model.";
        public static string TextValue245() => "Message Claude…";
        public static string TextValue248() => "• ";
        public static string TextValue250() => "Message to Claude";
        public static string TextValue251() => "\n";
        public static string TextValue252() => "{";
        public static string TextValue254() => ";";
        public static string TextValue255() => "    ";
        public static string TextValue256() => "\r";
        public static string TextValue257() => "attachment";
        public static string LineMeasureText() => "Ag";
        public static string CopyMenuText() => "Copy";
        public static string ClearSelectionMenuText() => "Clear selection";

        // ModelConverter and CanvasBuilder: the model placed on the canvas as wired components.
        public static string TextValue65() => "There is no Grasshopper document to place the components on.";
        public static string TextValue66() => "There is no model to place.";
        public static string TextValue67() => "Place model canvas";
        public static string TextValue68() => "Beam curves";
        public static string TextValue69() => "Shell meshes";
        public static string TextValue70() => "Placed ";
        public static string TextValue71() => " beam curve(s) and ";
        public static string TextValue72() => " shell mesh(es)";
        public static string TextValue73() => " wired into a model chat, the load viewer, the mesher and the ETABS, SAP2000, Strand7 and IFC writers.";
        public static string TextValue83() => "Fixed";
        public static string TextValue84() => "Free";
        public static string TextValue85() => "Support points";
        public static string TextValue93() => "the model has no supports";
        public static string TextValue94() => "supports not placed (";
        public static string TextValue95() => "Load points";
        public static string TextValue99() => "point loads not placed (";
        public static string TextValue102() => "Place model components";
        public static string TextValue104() => "Placed ";
        public static string TextValue105() => " material(s), ";
        public static string TextValue106() => " beam(s) and ";
        public static string TextValue107() => " shell(s) with their supports and loads";
        public static string TextValue108() => ", assembled into a model wired into analysis, the load viewer and the ETABS, SAP2000, Strand7 and IFC writers";
        public static string TextValue109() => "|";
        public static string TextValue110() => ";";
        public static string LookupString976() => "pressure:";
        public static string LookupString977() => "area:";
        public static string LookupString978() => "line:";
    }
}
