using System;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// One horizontal slider on a component's canvas: what it holds
    /// (<c>Get</c>), how dragging it writes back (<c>Set</c>), where it can
    /// roam (<c>Min</c>/<c>Max</c>), how much precision to show, and whether
    /// something is wired into the same input (<c>IsWired</c>).
    /// </summary>
    public sealed class ComponentSlider
    {
        /// <summary>
        /// Stores every argument exactly as given. Nothing here checks that min is below max, that
        /// decimals is non-negative, or that any delegate is non-null.
        /// </summary>
        public ComponentSlider(
            string label,
            double min,
            double max,
            int decimals,
            Func<double> get,
            Action<double> set,
            Func<bool> isWired)
        {
            Label = label;
            Min = min;
            Max = max;
            Decimals = decimals;
            Get = get;
            Set = set;
            IsWired = isWired;
        }

        public string Label { get; }

        public double Min { get; }

        public double Max { get; }

        public int Decimals { get; }

        /// <summary>
        /// A delegate rather than a stored number, so each call reads the caller's current value.
        /// </summary>
        public Func<double> Get { get; }

        public Action<double> Set { get; }

        public Func<bool> IsWired { get; }
    }
}
