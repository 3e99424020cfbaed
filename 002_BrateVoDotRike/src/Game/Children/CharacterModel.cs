namespace BrateVo.DotRike.Game.Children
{
    public class CharacterModel : ChildModelBase
    {
        /// <summary>
        /// How many items the character carries into a dungeon.
        /// </summary>
        public int GetBaggageCapacity(int characterMasterId)
        {
            return Parent.Masters.GetCharacter(characterMasterId).BaggageCapacity;
        }
    }
}
