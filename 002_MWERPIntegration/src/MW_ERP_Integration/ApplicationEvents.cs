namespace MW_ERP_Integration
{
    /// <summary>
    /// Events the host raises on the add-in: it initializes the add-in's shared state before any
    /// entry point is called.
    /// </summary>
    public interface ApplicationEvents
    {
        void InitializeAll();
    }
}
