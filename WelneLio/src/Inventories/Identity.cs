/*
 * Wraps an int as an item identity with value equality. Two identities are equal when their ints
 * match, the hash is the int itself, and ToIdentity converts an int, so 5.ToIdentity() equals new
 * Identity(5).
 */
using System;

namespace WelneLio.Inventories
{
    /// <summary>
    /// What an inventory finds an item by.
    /// </summary>
    public struct Identity : IEquatable<Identity>
    {
        public int Value { get; }

        public Identity(int value)
        {
            Value = value;
        }

        public bool Equals(Identity other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Identity other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => Value.ToString();
    }

    public static class IdentityExtensions
    {
        public static Identity ToIdentity(this int value) => new Identity(value);
    }
}
