using WelneLio.Inventories;

namespace GeneratedCommon
{
    /// <summary>
    /// An item that an inventory finds by its identity.
    /// </summary>
    public interface IIdentifiable
    {
        Identity Id { get; }
    }
}
