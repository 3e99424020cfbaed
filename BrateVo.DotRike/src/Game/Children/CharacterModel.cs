/*
 * Looks up a character's baggage capacity in master data reached through the parent model, and
 * ShopModel delegates to it.
 */
namespace BrateVo.DotRike.Game.Children
{
    public class CharacterModel : ChildModelBase
    {
        /// <summary>
        /// ダンジョンに持ち込めるバックパックの容量
        /// </summary>
        public int GetBaggageCapacity(int characterMasterId)
        {
            return Parent.Masters.GetCharacter(characterMasterId).BaggageCapacity;
        }
    }
}
