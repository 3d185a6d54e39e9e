/*
 * Fills lstBoms with the short names of the allowed templates and preselects one. The window
 * closes in one of two ways: OK or a double click copies the selected short name into BomSelected,
 * and Cancel clears it. Closing from the title bar leaves BomSelected empty, because nothing else
 * sets it. The window position is restored on load and saved on close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SharedCode;

namespace MW_ERP_Integration
{
    /// <summary>
    /// Lets the user pick one of the BOM templates the administrator allows (BomOptions.OkBoms).
    /// BomSelected is the chosen template's short name, or empty when the user cancels.
    /// </summary>
    internal partial class SelectBomWindow : Window
    {
        /// <summary>
        /// The short name of the chosen template; empty until the user confirms one
        /// </summary>
        internal string BomSelected { get; private set; } = "";

        public SelectBomWindow()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            InitializeComponent();

            Title = ApplicationShared.MyLocalizer.TranslateThis("IXTADOR ERP Integration: BOM");
            lblSelect.Text = ApplicationShared.MyLocalizer.TranslateThis("Select a BOM:");
            btnOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");

            // The main template is selected at the start.
            foreach (BomTemplate template in ApplicationShared.GlobalSettings.BomOptions.OkBoms)
            {
                lstBoms.Items.Add(template.ShortName);
                // Only the first template with UpdateFlag is chosen, because once SelectedIndex is
                // set it is no longer negative. For flags false, true, true the index is 1; with
                // no flag set nothing is selected.
                if (template.UpdateFlag && lstBoms.SelectedIndex < 0)
                {
                    // Count - 1 is the index of the item just added.
                    lstBoms.SelectedIndex = lstBoms.Items.Count - 1;
                }
            }

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), lstBoms.Items.Count.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WinPositions.LoadWindowPosition(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            WinPositions.SaveWindowPosition(this);
        }

        private void lstBoms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps OK enabled only while an item is selected, which SelectAndClose needs.
            btnOk.IsEnabled = lstBoms.SelectedItem != null;
        }

        private void lstBoms_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click with nothing selected does nothing, since SelectAndClose reads
            // SelectedItem without a null check.
            if (lstBoms.SelectedItem != null)
            {
                SelectAndClose();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectAndClose();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BomSelected = "";
            Close();
        }

        private void SelectAndClose()
        {
            // The selected item is the short name string added in the constructor.
            BomSelected = lstBoms.SelectedItem.ToString();
            Log.WriteDebug("BOM selected: " + BomSelected, GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
            Close();
        }
    }
}
