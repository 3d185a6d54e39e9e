/*
 * Runs the hub window for the admin tools. Loading restores the saved window position, translates
 * every label, and makes the CADLink panel usable only for a CadLink integration. Each button
 * hands off to one ApplicationShared opener or to a method on the CADLink integrator. Closing
 * stores the position again, so the window reopens where it was left.
 */
using System;
using System.Reflection;
using System.Windows;
using MW_ERP_Integration.ErpIntegrators;
using static SharedCode;

namespace MW_ERP_Integration {
    /// <summary>
    /// Interaction logic for AdminTool_All.xaml: the admin hub that ApplicationShared.ShowAdminTool
    /// opens. Each button opens one admin tool as a dialog; the CADLink connector's own two tools
    /// are offered only when the ERP integration is CADLink.
    /// </summary>
    internal partial class AdminTool_All : Window {
        public AdminTool_All() {
            InitializeComponent();
        }

        /// <summary>
        /// Only this branch turns the CADLink panel on. Nothing here turns it off, so for every
        /// other integration it keeps the state that InitializeComponent gave it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            WinPositions.LoadWindowPosition(this);
            LocalizeMe();
            if (ApplicationShared.ErpIntegrationType == EnumIntegrations.CadLink) {
                stackCadLink.IsEnabled = true;
                stackCadLink.Visibility = Visibility.Visible;
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// The window title and the heading use the same translation key, so they always show the
        /// same text.
        /// </summary>
        private void LocalizeMe() {
            this.Title = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration Settings");
            lblSettings.Text = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration Settings");
            btnItemMaster.Content = ApplicationShared.MyLocalizer.TranslateThis("Item Master");
            btnBom.Content = ApplicationShared.MyLocalizer.TranslateThis("BOM");
            btnVisualCues.Content = ApplicationShared.MyLocalizer.TranslateThis("Visual Cues");
            btnDBWarm.Content = ApplicationShared.MyLocalizer.TranslateThis("DBWarm");
            btnErpConnection.Content = ApplicationShared.MyLocalizer.TranslateThis("ERP Connection");
            btnCadLinkConfiguration.Content = ApplicationShared.MyLocalizer.TranslateThis("CADLink Configuration");
            btnClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Close");
        }

        /// <summary>
        /// Each tool button only delegates. The hub keeps no state of its own, so any number of
        /// tools can be opened from it one after another.
        /// </summary>
        private void btnItemMaster_Click(object sender, RoutedEventArgs e) {
            ApplicationShared.ShowAdminToolItemMaster();
        }

        private void btnBom_Click(object sender, RoutedEventArgs e) {
            ApplicationShared.ShowAdminToolBom();
        }

        private void btnVisualCues_Click(object sender, RoutedEventArgs e) {
            ApplicationShared.ShowAdminToolVisualCues();
        }

        private void btnDBWarm_Click(object sender, RoutedEventArgs e) {
            ApplicationShared.ShowAdminToolDBWarm();
        }

        /// <summary>
        /// The CADLink buttons are shown only for that integration, so the integrator is a
        /// CadLinkIntegration here.
        /// </summary>
        private void btnErpConnection_Click(object sender, RoutedEventArgs e) {
            ((CadLinkIntegration)ApplicationShared.ErpIntegration).ErpConnectionAdminTool();
        }

        /// <summary>
        /// The cast relies on the same rule as the ERP Connection button: this handler is reachable
        /// only when the integrator is a CadLinkIntegration.
        /// </summary>
        private void btnCadLinkConfiguration_Click(object sender, RoutedEventArgs e) {
            ((CadLinkIntegration)ApplicationShared.ErpIntegration).ConfigurationAdminTool();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Pairs with LoadWindowPosition in Window_Loaded, so the next opening restores this
        /// position.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            WinPositions.SaveWindowPosition(this);
        }
    }
}
