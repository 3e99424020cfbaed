/*
 * Singly linked node holding a reference-type item and a settable link to the next node.
 */
namespace WelneLio.Collections
{
    public interface INode<T> where T : class
    {
        T Item { get; }
        INode<T> Next { get; set; }
    }
}
