namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Kind of a structural link — a topology reference that ties two or more
    /// nodes of an underlying mesh model together.
    ///
    ///     Rigid       – nodes rigidly tied together.
    ///     MasterSlave – first node is the master; each subsequent node is a
    ///                   slave that follows the master.
    ///     Beam        – nodes joined by a beam member.
    ///     Truss       – nodes joined by an axial-only member.
    /// </summary>
    public enum LinkKind
    {
        Rigid,
        MasterSlave,
        Beam,
        Truss,
    }
}
