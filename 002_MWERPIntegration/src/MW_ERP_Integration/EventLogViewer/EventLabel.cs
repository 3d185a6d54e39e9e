/*
 * Holds one event's five text fields; because it is a struct, assignment copies it.
 */
namespace MW_ERP_Integration.EventLogViewer
{
    internal struct EventLabel
    {
        public string Date;
        public string User;
        public string Description;
        public string State;
        public string Rev;
    }
}
