/*
 * Declares enumerations naming structural material kinds and shell element types.
 */
namespace Valdelio.Core.Model
{
    public enum MaterialType
    {
        /// <summary>
        /// As value zero, Other is the default MaterialType.
        /// </summary>
        Other,
        Concrete,
        Steel,
        Timber,
        Aluminium,
        Masonry
    }

    public enum ShellType
    {
        ShellKL,
        ShellRM,
        Shell3D,
        Plate,
        Membrane,
        Null
    }
}
