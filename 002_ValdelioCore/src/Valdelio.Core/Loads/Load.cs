namespace Valdelio.Core.Loads;

/// <summary>
/// A load assigned to elements, booked against one <see cref="LoadCase"/>.
/// </summary>
public abstract class Load
{
    protected Load(LoadCase loadCase)
    {
        Case = loadCase;
    }

    public LoadCase Case { get; set; }

    public string CaseName => Case.Name;

    public abstract string Summary();
}
