/*
 * Grasshopper goo wrappers that let nodes, materials, sections and structural models travel along
 * wires. Each wrapper holds a reference, and both Duplicate and the copy constructor share the
 * wrapped object instead of cloning it. A wrapper is valid exactly when its value is non-null.
 * Only the node and material wrappers override CastFrom to accept other input.
 */
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Localization;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;
public class GH_Node : GH_Goo<Node>
{
    public GH_Node()
    { }

    public GH_Node(Node value)
    {
        Value = value;
    }

    public GH_Node(GH_Node other)
    {
        // Shares the same Node instance, so a change to it shows through both goo.
        Value = other.Value;
    }

    public override bool IsValid => Value != null;

    public override string TypeName => StringTable.TextValue45();

    public override string TypeDescription => StringTable.TextValue46();

    public override IGH_Goo Duplicate() => new GH_Node(this);

    public override string ToString() => Value?.ToString() ?? StringTable.TextValue47();

    public override bool CastFrom(object source)
    {
        if (source == null)
            return false;

        // Casts are tried in this order: a Node directly, then node goo, then anything Grasshopper
        // can turn into a point.
        if (source is Node node)
        {
            Value = node;
            return true;
        }

        if (source is GH_Node goo)
        {
            Value = goo.Value;
            return true;
        }

        var pt = Point3d.Unset;
        // GH_Conversion.Both permits both primary and secondary conversions, and a point that is
        // still unset or otherwise invalid is rejected.
        if (GH_Convert.ToPoint3d(source, ref pt, GH_Conversion.Both) && pt.IsValid)
        {
            // A node built from a bare point gets id -1 and the point's coordinates.
            Value = new Node(-1, pt.X, pt.Y, pt.Z);
            return true;
        }

        return false;
    }
}

public class GH_Material : GH_Goo<Material>
{
    public GH_Material()
    { }

    public GH_Material(Material value)
    {
        Value = value;
    }

    public GH_Material(GH_Material other)
    {
        Value = other.Value;
    }

    public override bool IsValid => Value != null;

    public override string TypeName => StringTable.TextValue48();

    public override string TypeDescription => StringTable.TextValue49();

    public override IGH_Goo Duplicate() => new GH_Material(this);

    public override string ToString() => Value?.ToString() ?? StringTable.TextValue50();

    public override bool CastFrom(object source)
    {
        if (source is Material m) { Value = m; return true; }
        if (source is GH_Material g) { Value = g.Value; return true; }

        // A string, or any goo that converts to one, is used as a catalog key after trimming.
        string key = null;
        if (source is string str) key = str;
        else if (source is IGH_Goo goo) GH_Convert.ToString(goo, out key, GH_Conversion.Both);

        if (!string.IsNullOrWhiteSpace(key))
        {
            var k = key.Trim();
            Material created = default;
            // The steel catalog is tried before the concrete one, so a key found in both yields
            // the steel material.
            if (SteelCatalog.TryCreateMaterial(k, 0, ref created)
                || ConcreteCatalog.TryCreateMaterial(k, 0, ref created))
            {
                Value = created;
                return true;
            }
        }
        return false;
    }
}

public class GH_Section : GH_Goo<SectionProperty>
{
    public GH_Section()
    { }

    public GH_Section(SectionProperty value)
    {
        Value = value;
    }

    public GH_Section(GH_Section other)
    {
        Value = other.Value;
    }

    public override bool IsValid => Value != null;

    public override string TypeName => StringTable.TextValue51();

    public override string TypeDescription => StringTable.TextValue52();

    public override IGH_Goo Duplicate() => new GH_Section(this);

    /// <summary>
    /// Shows the runtime type name of the section followed by its name, with string-table text
    /// around the name.
    /// </summary>
    public override string ToString() => Value == null
        ? StringTable.TextValue15()
        : Value.GetType().Name + StringTable.TextValue53() + Value.Name + StringTable.TextValue54();
}

public class GH_Model : GH_Goo<StructuralModel>
{
    public GH_Model()
    { }

    public GH_Model(StructuralModel value)
    {
        Value = value;
    }

    public GH_Model(GH_Model other)
    {
        Value = other.Value;
    }

    public override bool IsValid => Value != null;

    public override string TypeName => StringTable.TextValue55();

    public override string TypeDescription => StringTable.TextValue56();

    public override IGH_Goo Duplicate() => new GH_Model(this);

    public override string ToString() => Value?.ToString() ?? StringTable.TextValue57();
}
