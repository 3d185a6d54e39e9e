/*
 * Loading runs a worker that reads ApplicationShared.MyOptions, then copies the two options into
 * the check boxes and swaps the spinner grid (gridBegin) for gridMain. Ticking a box enables
 * Apply. Apply and OK read the ticks into fields on the UI thread, and a second worker writes them
 * into MyOptions and saves them while the spinner shows. The error message and the unsaved-changes
 * prompt sit over a faded main grid, and each one takes over which buttons answer Enter and Esc.
 * CancelClicked and OptionHasChanged decide whether a close is let through or turned into the
 * prompt.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using static SharedCode;

namespace MW_ERP_Integration {
    /// <summary>
    /// Interaction logic for UserOptionsControl.xaml: edits the user's logging options
    /// (ApplicationShared.MyOptions) and saves them with UserOptions.SaveMe. They reach the logger
    /// through ApplicationShared.ApplicationChecksAtStartup on the add-in's next call.
    /// </summary>
    public partial class UserOptionsControl : Window {
        private BackgroundWorker BackgroundLoad = new BackgroundWorker();
        private BackgroundWorker BackgroundSave = new BackgroundWorker();

        /// <summary>
        /// Stays false until the check boxes are filled from the options, so the events raised by
        /// that filling are not taken as user changes.
        /// </summary>
        private bool iLoaded = false;
        private bool SaveOk = false;
        /// <summary>
        /// Tells the save's completion whether to close the window after a successful save.
        /// </summary>
        private bool OkHit = false;
        /// <summary>
        /// Filled by SaveMe through ref on the worker thread and read in the completion on the UI
        /// thread.
        /// </summary>
        private string SaveErrorMsg = "";
        private bool OptionHasChanged = false;
        /// <summary>
        /// Set just before Close by Cancel and by Close Without Saving, so Window_Closing lets the
        /// close through.
        /// </summary>
        private bool CancelClicked = false;

        /// <summary>
        /// The ticks read on the UI thread for the background save.
        /// </summary>
        private bool newLogDebugAndTrace = false;
        private bool newLogWarningsAndInfo = false;

        public UserOptionsControl() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            WinPositions.LoadWindowPosition(this);

            this.Title = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration: User Options");
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading: Please wait...");

            // The handlers are attached before RunWorkerAsync, so the load cannot finish before
            // its completion handler is in place.
            BackgroundLoad.DoWork += BackgroundLoad_DoWork;
            BackgroundLoad.RunWorkerCompleted += BackgroundLoad_Completed;

            BackgroundSave.DoWork += BackgroundSave_DoWork;
            BackgroundSave.RunWorkerCompleted += BackgroundSave_Completed;

            BackgroundLoad.RunWorkerAsync();
        }

        /// <summary>
        /// Reading MyOptions loads the user's options file the first time.
        /// </summary>
        private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // The value is read only for its loading side effect, which then happens off the UI
            // thread; the completion reads MyOptions again.
            UserOptions options = ApplicationShared.MyOptions;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void BackgroundLoad_Completed(object sender, RunWorkerCompletedEventArgs e) {
            LocalizeMe();
            // Setting IsChecked can raise checkChanged, which ignores it because iLoaded is still
            // false.
            checkLogDebugAndTrace.IsChecked = ApplicationShared.MyOptions.LogDebugAndTrace;
            checkLogWarningsAndInfo.IsChecked = ApplicationShared.MyOptions.LogWarningsAndInfo;

            HideBeginGrid();
            ShowMainGrid();

            // Switching Topmost on and off brings the window to the front once without keeping it
            // above other windows.
            Topmost = true;
            Topmost = false;

            iLoaded = true;
        }

        private void LocalizeMe() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            lblLogging.Text = ApplicationShared.MyLocalizer.TranslateThis("Logging");
            checkLogDebugAndTrace.Content = ApplicationShared.MyLocalizer.TranslateThis("Log Debug and Trace Messages");
            checkLogWarningsAndInfo.Content = ApplicationShared.MyLocalizer.TranslateThis("Log Warnings and Information Messages");
            btnApply.Content = ApplicationShared.MyLocalizer.TranslateThis("Apply");
            btnOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            btnCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel");
            btnMsgOk.Content = ApplicationShared.MyLocalizer.TranslateThis("OK");
            lblUnsavedChangesTitle.Text = ApplicationShared.MyLocalizer.TranslateThis("Unsaved Changes");
            lblUnsavedChangesMessage.Text = ApplicationShared.MyLocalizer.TranslateThis("Some changes have not been saved.") + Environment.NewLine + Environment.NewLine +
                ApplicationShared.MyLocalizer.TranslateThis("Would you like to close without saving?");
            btnUnsavedChangesClose.Content = ApplicationShared.MyLocalizer.TranslateThis("Close Without Saving");
            btnUnsavedChangesCancel.Content = ApplicationShared.MyLocalizer.TranslateThis("Cancel Close");
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Any tick change after loading counts as a change, even one that puts a box back to its
        /// saved value.
        /// </summary>
        private void checkChanged(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                PossiblyEnableApplyButton();
            }
        }

        private void PossiblyEnableApplyButton() {
            OptionHasChanged = true;
            btnApply.IsEnabled = true;
        }

        private void SaveSettings() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // IsChecked is a nullable bool, so an indeterminate box saves as false. The ticks are
            // read here because the worker must not touch controls.
            newLogDebugAndTrace = checkLogDebugAndTrace.IsChecked ?? false;
            newLogWarningsAndInfo = checkLogWarningsAndInfo.IsChecked ?? false;

            // Cleared so a result from an earlier save cannot carry over into this one.
            SaveOk = false;
            SaveErrorMsg = "";
            HideMainGrid();
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Saving: Please wait...");
            ShowBeginGrid();

            // The main grid is hidden above, so Apply and OK cannot start a second save while this
            // worker is busy.
            BackgroundSave.RunWorkerAsync();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Runs on a worker thread; touches no control.
        /// </summary>
        private void BackgroundSave_DoWork(object sender, DoWorkEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Writes the shared options object on the worker thread. SaveMe reports failure
            // through its return value and SaveErrorMsg.
            ApplicationShared.MyOptions.LogDebugAndTrace = newLogDebugAndTrace;
            ApplicationShared.MyOptions.LogWarningsAndInfo = newLogWarningsAndInfo;
            SaveOk = ApplicationShared.MyOptions.SaveMe(ref SaveErrorMsg);
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void BackgroundSave_Completed(object sender, RunWorkerCompletedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            HideBeginGrid();
            ShowMainGrid();
            if (SaveOk) {
                // A successful save disables Apply and clears OptionHasChanged, so a later close
                // goes through without the prompt.
                btnApply.IsEnabled = false;
                OptionHasChanged = false;
                // Only a save started by OK closes the window, and only when it succeeds.
                if (OkHit) {
                    Close();
                }
            } else {
                // On failure Apply stays enabled and OptionHasChanged stays true, so the user can
                // retry or is prompted on close.
                FadeMainGrid();
                ShowMessage(ApplicationShared.MyLocalizer.TranslateThis("ERROR SAVING"), SaveErrorMsg);
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void btnApply_Click(object sender, RoutedEventArgs e) {
            // Cleared so that an Apply after an earlier OK attempt keeps the window open.
            OkHit = false;
            SaveSettings();
        }

        /// <summary>
        /// An enabled Apply means unsaved ticks, which OK saves first. A change left over from a
        /// failed save asks before closing.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // Traced cases: with Apply enabled, OK saves and then closes on success; with Apply
            // off but a change recorded, OK shows the prompt; with neither, OK closes at once.
            if (btnApply.IsEnabled) {
                OkHit = true;
                SaveSettings();
            } else if (OptionHasChanged) {
                FadeMainGrid();
                ShowUnsavedChangesGrid();
            } else {
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Discards the ticks. MyOptions is written only by the save worker, so it keeps its
            // earlier values.
            CancelClicked = true;
            Close();
        }

        private void btnMsgOk_Click(object sender, RoutedEventArgs e) {
            // Brings the main grid back at full opacity and enabled, with Apply still enabled
            // after a failed save.
            HideMessage();
            ShowMainGrid();
        }

        private void btnUnsavedChangesCancel_Click(object sender, RoutedEventArgs e) {
            // Returns to editing without closing; OptionHasChanged stays set, so the next close
            // prompts again.
            HideUnsavedChangesGrid();
            ShowMainGrid();
        }

        private void btnUnsavedChangesClose_Click(object sender, RoutedEventArgs e) {
            CancelClicked = true;
            Close();
        }

        private void ShowUnsavedChangesGrid() {
            gridUnsavedChanges.IsEnabled = true;
            gridUnsavedChanges.Visibility = Visibility.Visible;
            // While the prompt shows, Enter means Close Without Saving and Esc means Cancel Close.
            btnUnsavedChangesClose.IsDefault = true;
            btnUnsavedChangesCancel.IsCancel = true;
        }
        private void HideUnsavedChangesGrid() {
            gridUnsavedChanges.IsEnabled = false;
            gridUnsavedChanges.Visibility = Visibility.Hidden;
            btnUnsavedChangesClose.IsDefault = false;
            btnUnsavedChangesCancel.IsCancel = false;
        }
        private void ShowMainGrid() {
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 1;
            // Restores Enter for OK and Esc for Cancel; the faded and hidden states turn these off
            // so the keys reach the overlay's buttons.
            btnOk.IsDefault = true;
            btnCancel.IsCancel = true;
        }
        private void FadeMainGrid() {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Visible;
            // Stays visible at half opacity behind an overlay but takes no input.
            gridMain.Opacity = 0.5;
            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
        }
        private void HideMainGrid() {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
            gridMain.Opacity = 1;
            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
        }
        private void HideBeginGrid() {
            gridBegin.IsEnabled = false;
            gridBegin.Visibility = Visibility.Hidden;
        }
        private void ShowBeginGrid() {
            gridBegin.IsEnabled = true;
            gridBegin.Visibility = Visibility.Visible;
        }
        private void ShowMessage(string title, string message) {
            lblMsgTitle.Text = title;
            lblMsgMessage.Text = message;
            gridMsg.IsEnabled = true;
            gridMsg.Visibility = Visibility.Visible;
            btnMsgOk.IsDefault = true;
            // While the message shows, both Enter and Esc press its OK button.
            btnMsgOk.IsCancel = true;
        }
        private void HideMessage() {
            btnMsgOk.IsDefault = false;
            btnMsgOk.IsCancel = false;
            gridMsg.IsEnabled = false;
            gridMsg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Cancel and "Close Without Saving" close at once; any other close with unsaved changes
        /// shows the prompt instead.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            // Closing from the title bar after a failed save or with unsaved ticks shows the
            // prompt. A close after a successful save goes through, because the completion clears
            // OptionHasChanged first.
            if (!CancelClicked && OptionHasChanged) {
                FadeMainGrid();
                ShowUnsavedChangesGrid();
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            // Runs only for a close that was not cancelled, so a prompted close saves no position.
            WinPositions.SaveWindowPosition(this);
        }
    }
}
