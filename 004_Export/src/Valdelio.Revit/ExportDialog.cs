using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Valdelio.Revit;

/// <summary>Lets the user choose the export options; <see cref="Options"/> holds them after OK.</summary>
public sealed class ExportDialog : Form
{
    private readonly CheckedListBox _sources, _categories;
    private readonly ComboBox[] _levels;
    private readonly Dictionary<GeometrySource, CheckedListBox> _attributes = new();
    private readonly CheckBox _randomColors;

    public ExportOptions Options { get; private set; }

    public ExportDialog(ExportOptions initial)
    {
        Options = initial;
        Text = "Valdelio — export options";
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(700, 470);

        _sources = Checks("sources", "Export", 12, 12, 210, 70, Values<GeometrySource>(), initial.Sources.Contains);
        _categories = Checks("categories", "Categories", 12, 112, 210, 150, Values<ExportCategory>(), initial.Categories.Contains);

        AddLabel("Layers below the model's layer", 244, 12);
        // At least four level slots, more if the initial hierarchy is longer.
        _levels = new ComboBox[Math.Max(4, initial.Hierarchy.Count)];
        for (int i = 0; i < _levels.Length; i++)
        {
            var combo = new ComboBox { Name = "level" + i, DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(244, 34 + 30 * i), Width = 200 };
            combo.Items.Add("(none)");
            foreach (Field f in Values<Field>()) combo.Items.Add(f);
            // Index 0 is "(none)"; slots beyond the initial hierarchy start there.
            combo.SelectedIndex = i < initial.Hierarchy.Count ? combo.Items.IndexOf(initial.Hierarchy[i]) : 0;
            _levels[i] = combo;
            Controls.Add(combo);
        }
        _randomColors = new CheckBox { Name = "randomColors", Text = "Random layer colours", Checked = initial.RandomLayerColors, Location = new Point(244, 44 + 30 * _levels.Length), AutoSize = true };
        Controls.Add(_randomColors);

        int x = 12;
        foreach (GeometrySource s in Values<GeometrySource>())
        {
            // Sources without stored attributes start with nothing checked.
            var fields = initial.Attributes.TryGetValue(s, out var list) ? list : new List<Field>();
            _attributes[s] = Checks("attributes" + s, "User strings: " + Display(s), x, 284, 210, 130, Values<Field>(), fields.Contains);
            x += 222;
        }

        var ok = new Button { Name = "ok", Text = "OK", Location = new Point(520, 430), Width = 80 };
        var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(608, 430), Width = 80 };
        // Options is replaced only on OK; Cancel keeps the initial options.
        ok.Click += (_, _) => { Options = Collect(); DialogResult = DialogResult.OK; };
        Controls.Add(ok);
        Controls.Add(cancel);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    /// <summary>
    /// OfType drops "(none)" slots, so gaps between chosen levels close up.
    /// </summary>
    private ExportOptions Collect() => new()
    {
        Sources = new HashSet<GeometrySource>(_sources.CheckedItems.Cast<GeometrySource>()),
        Categories = _categories.CheckedItems.Cast<ExportCategory>().ToList(),
        Hierarchy = _levels.Select(c => c.SelectedItem).OfType<Field>().ToList(),
        Attributes = _attributes.ToDictionary(kv => kv.Key, kv => kv.Value.CheckedItems.Cast<Field>().ToList()),
        RandomLayerColors = _randomColors.Checked,
    };

    private CheckedListBox Checks<T>(string name, string label, int x, int y, int w, int h, IEnumerable<T> values, Func<T, bool> isChecked)
    {
        AddLabel(label, x, y);
        var list = new CheckedListBox { Name = name, Location = new Point(x, y + 22), Size = new Size(w, h), CheckOnClick = true, FormattingEnabled = true };
        // Items stay enum values for the casts in Collect; only the shown text comes from Display.
        list.Format += (_, e) => e.Value = Display(e.ListItem!);
        foreach (T v in values) list.Items.Add(v!, isChecked(v));
        Controls.Add(list);
        return list;
    }

    private void AddLabel(string text, int x, int y) => Controls.Add(new Label { Text = text, Location = new Point(x, y), AutoSize = true });

    private static IEnumerable<T> Values<T>() => Enum.GetValues(typeof(T)).Cast<T>();

    /// <summary>
    /// The fallback inserts a space before each capital that follows a lowercase letter:
    /// "ModelFormat" becomes "Model Format".
    /// </summary>
    private static string Display(object value) => value switch
    {
        GeometrySource.Analytical => "Analytical members",
        GeometrySource.Centerline => "Element centerlines",
        GeometrySource.Solid => "Solids",
        ExportCategory.Structure => "Structural Columns",
        _ => Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " "),
    };
}
