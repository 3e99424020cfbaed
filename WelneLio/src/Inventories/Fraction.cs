namespace WelneLio.Inventories
{
    /// <summary>
    /// Numerator out of denominator, such as resources loaded out of all to load.
    /// </summary>
    public struct Fraction<T>
    {
        public T Numerator { get; }
        public T Denominator { get; }

        public Fraction(T numerator, T denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public override string ToString() => $"{Numerator}/{Denominator}";
    }
}
