using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.FileIO;

namespace Valdelio.Revit;

/// <summary>
/// Creates named layers for each path below a single root layer and keeps a by-path lookup,
/// so every object is assigned directly to its named layer.
/// </summary>
internal sealed class LayerTree
{
    private const char Sep = '\u0001'; // unambiguous internal path separator
    private readonly File3dm _file;
    private readonly string _root;
    private readonly bool _randomColors;
    private readonly Dictionary<string, int> _indexByPath = new();      // key -> layer index
    private readonly Dictionary<string, Guid> _idByPath = new();            // key -> layer id
    /// <summary>
    /// The fixed seed repeats the same color sequence on every run.
    /// </summary>
    private readonly Random _rng = new(12345);

    public LayerTree(File3dm file, string root, bool randomColors = false)
    {
        _file = file;
        _root = root;
        _randomColors = randomColors;
        GetOrCreate(Array.Empty<string>()); // ensure the root layer exists
    }

    private System.Drawing.Color NextColor() =>
        System.Drawing.Color.FromArgb(255, _rng.Next(40, 230), _rng.Next(40, 230), _rng.Next(40, 230));

    /// <summary>Returns the layer index for the path root/seg1/seg2/…, creating any missing layers.</summary>
    public int GetOrCreate(IReadOnlyList<string> segmentsBelowRoot)
    {
        var full = new List<string> { _root };
        full.AddRange(segmentsBelowRoot);

        string key = "";
        int parentIndex = -1;
        Guid parentId = Guid.Empty;
        for (int i = 0; i < full.Count; i++)
        {
            key = i == 0 ? full[0] : key + Sep + full[i];
            if (_indexByPath.TryGetValue(key, out int existing))
            {
                parentIndex = existing;
                parentId = _idByPath[key];
                continue;
            }

            var id = Guid.NewGuid();
            var layer = new Layer { Name = full[i] };
            // If the id cannot be set, use the layer's own id (or none).
            try { layer.Id = id; }
            catch
            {
                try { id = layer.Id; }
                catch { id = Guid.Empty; }
            }
            // With an empty parent id (the root, or a parent whose id could not be read), the
            // layer is created at top level.
            if (parentId != Guid.Empty) layer.ParentLayerId = parentId;
            if (_randomColors) layer.Color = NextColor();

            // The index is read before Add, so it matches the new layer's position only if Add
            // appends at the end of AllLayers.
            int idx = _file.AllLayers.Count;
            _file.AllLayers.Add(layer);
            _indexByPath[key] = idx;
            _idByPath[key] = id;
            parentIndex = idx;
            parentId = id;
        }
        // This is the deepest segment's index; with no segments it is the root's index.
        return parentIndex;
    }
}
