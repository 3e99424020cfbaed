/*
 * Declares a child model that adds no members to ChildModelBase.
 */
namespace BrateVo.DotRike.Game.Children
{
    public class ProductModel : ChildModelBase
    {
    }
}
