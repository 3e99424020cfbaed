/*
 * Gives the shop a character's baggage capacity by delegating to the parent's CharacterModel, so
 * both use one lookup.
 */
namespace BrateVo.DotRike.Game.Children
{
    public class ShopModel : ChildModelBase
    {
        /// <summary>
        /// キャラクターのバックパック容量。バックパックへ購入できる上限になる。
        /// </summary>
        public int GetBaggageCapacity(int characterMasterId)
        {
            return Parent.CharacterModel.GetBaggageCapacity(characterMasterId);
        }
    }
}
