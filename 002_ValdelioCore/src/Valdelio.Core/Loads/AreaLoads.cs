namespace Valdelio.Core.Loads;

using Valdelio.Core.Geometry;

/// <summary>A force per area on a shell, as a vector.</summary>
public sealed class AreaVectorLoad : Load
{
    public AreaVectorLoad(LoadCase loadCase, Vector3 forcePerArea) : base(loadCase)
    {
        ForcePerArea = forcePerArea;
    }

    public Vector3 ForcePerArea { get; }

    public override string Summary() => $"AreaVectorLoad {ForcePerArea} '{CaseName}'";
}

/// <summary>A pressure normal to a shell; positive along the shell normal.</summary>
public sealed class AreaPressureLoad : Load
{
    public AreaPressureLoad(LoadCase loadCase, double pressure) : base(loadCase)
    {
        Pressure = pressure;
    }

    public double Pressure { get; }

    public override string Summary() => $"AreaPressureLoad {Pressure} '{CaseName}'";
}

/// <summary>A temperature change, with an optional gradient through the depth.</summary>
public sealed class ThermalLoad : Load
{
    public ThermalLoad(LoadCase loadCase, double temperatureChange, double gradient = 0) : base(loadCase)
    {
        TemperatureChange = temperatureChange;
        Gradient = gradient;
    }

    public double TemperatureChange { get; }
    public double Gradient { get; }

    public override string Summary() => $"ThermalLoad {TemperatureChange} / {Gradient} '{CaseName}'";
}

/// <summary>
/// Extra mass carried by elements; its weight acts along <see cref="Direction"/>,
/// which is gravity (0, 0, -1) unless given.
/// </summary>
public sealed class AddedMassLoad : Load
{
    public AddedMassLoad(LoadCase loadCase, double value, MassDistribution distribution, Vector3? direction) : base(loadCase)
    {
        Value = value;
        Distribution = distribution;
        Direction = direction ?? new Vector3(0, 0, -1);
    }

    public double Value { get; }
    public MassDistribution Distribution { get; }
    public Vector3 Direction { get; }

    public override string Summary() => $"AddedMassLoad {Value} {Distribution} {Direction} '{CaseName}'";

    /// <summary>
    /// This load as the element it is added to carries it: a mass given for the whole element
    /// (<see cref="MassDistribution.FullElement"/>) or with no distribution (<see cref="MassDistribution.None"/>)
    /// takes the element's own <paramref name="distribution"/>; any other distribution is kept.
    /// </summary>
    public AddedMassLoad ResolveDistribution(MassDistribution distribution)
    {
        if (Distribution != MassDistribution.FullElement && Distribution != MassDistribution.None)
            return this;
        return new AddedMassLoad(Case, Value, distribution, Direction);
    }
}
