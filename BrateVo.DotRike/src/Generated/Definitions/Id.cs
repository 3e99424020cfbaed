/*
 * Wraps an int so it can sit in inventories; identity, equality and hash all come from Value, so
 * two Id objects holding 7 are equal.
 */
using GeneratedCommon;
using WelneLio.Inventories;

namespace GeneratedCommon.Definitions
{
    /// <summary>
    /// インベントリで保持する ID。装備品の ID や購入済みのマスター ID など。
    /// </summary>
    public sealed class Id : IIdentifiable, ITypeAlias<int>
    {
        public int Value { get; }

        public Id(int value)
        {
            Value = value;
        }

        Identity IIdentifiable.Id => Value.ToIdentity();

        /// <summary>
        /// The cast is explicit, so (Id)7 is needed to build one from an int.
        /// </summary>
        public static explicit operator Id(int value) => new Id(value);

        public override bool Equals(object obj) => obj is Id other && other.Value == Value;
        public override int GetHashCode() => Value;
    }
}
