namespace MW_ERP_Integration
{
    /// <summary>
    /// Constants for primary document types
    /// </summary>
    internal enum PrimaryDocumentType
    {
        /// <summary>
        /// Values are fixed at 0 and 1, so stored or compared numbers depend on them.
        /// </summary>
        Drawing_or_Parent = 0,
        Model = 1,
    }
}
