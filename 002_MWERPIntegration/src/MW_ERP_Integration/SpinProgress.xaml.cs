using System.Windows.Controls;

namespace MW_ERP_Integration
{
    /// <summary>
    /// Busy spinner shown while a window's background worker runs; it turns for as long as it is
    /// loaded and visible.
    /// </summary>
    public partial class SpinProgress : UserControl
    {
        public SpinProgress()
        {
            InitializeComponent();
        }
    }
}
