namespace TelroZa.Core.Models
{
    /// <summary>
    /// A table row with an integer ID.
    /// </summary>
    public interface IIDTable
    {
        int ID { get; }
    }

    /// <summary>
    /// Because extractor operates at a base data level we only need simple extraction methods in
    /// the classes themselves
    /// </summary>
    public interface ITransferable
    {
        /// <summary>
        /// Load this object (usually new) with data from extractor
        /// </summary>
        /// <param name="oExtractor"></param>
        void Load(FieldValueExtractor oExtractor);
    }
}
