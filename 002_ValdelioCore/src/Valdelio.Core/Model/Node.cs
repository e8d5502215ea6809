/*
 * Holds a node's integer id and position, both settable after construction; the coordinate
 * constructor only wraps x, y and z in a Vector3.
 */
namespace Valdelio.Core.Model
{
    public sealed class Node
    {
        public const int UnassignedId = -1;

        public Node(int id, Vector3 position)
        {
            Id = id;
            Position = position;
        }

        public Node(int id, double x, double y, double z)
            : this(id, new Vector3(x, y, z))
        {
        }

        public int Id { get; set; }
        public Vector3 Position { get; set; }

        public override string ToString() => string.Format("Node {0}: {1}", Id, Position);
    }
}
