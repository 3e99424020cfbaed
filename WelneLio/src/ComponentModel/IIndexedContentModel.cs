/*
 * Exposes a readable and writable integer index on a content model.
 */
namespace WelneLio.ComponentModel
{
    public interface IIndexedContentModel
    {
        int Index { get; set; }
    }
}
