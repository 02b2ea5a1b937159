namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// A bool that also offers its negation as a property, for bindings and can-execute
    /// predicates that need the opposite state. Converts to and from bool implicitly.
    /// </summary>
    public struct InvertableBool
    {
        private readonly bool value;

        public InvertableBool(bool value)
        {
            this.value = value;
        }

        public bool Invert => !value;

        public static implicit operator bool(InvertableBool b)
        {
            return b.value;
        }

        public static implicit operator InvertableBool(bool b)
        {
            return new InvertableBool(b);
        }
    }
}
