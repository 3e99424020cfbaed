namespace BrateVo.DotRike.Game.Children
{
    public class ShopModel : ChildModelBase
    {
        /// <summary>
        /// The character's baggage capacity, which limits what is bought into the baggage.
        /// </summary>
        public int GetBaggageCapacity(int characterMasterId)
        {
            return Parent.CharacterModel.GetBaggageCapacity(characterMasterId);
        }
    }
}
