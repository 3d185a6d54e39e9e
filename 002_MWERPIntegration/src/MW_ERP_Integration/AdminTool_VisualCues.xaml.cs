/*
 * Lets an administrator choose the six visual-cue images (synched this revision, synched previous
 * revision and never synched, for both Item Master and BOM) and store them in
 * ApplicationShared.GlobalSettings.VisualCues. When the window loads, a background worker pauses
 * briefly while the spinner grid shows. Its completion handler then fills the labels and previews
 * and swaps to the main grid. Each pick is held in a pending path field until Apply or OK copies
 * the non-empty ones into the shared settings, after which a second worker calls SaveVisualCues.
 * The spinner, error and unsaved-changes overlays are shown by toggling visibility, enabled state
 * and default/cancel buttons, and the closing handler sends unsaved edits to the unsaved-changes
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static SharedCode;
using System.IO;

namespace MW_ERP_Integration {
    /// <summary>
    /// Interaction logic for AdminTool_VisualCues.xaml
    /// </summary>
    internal partial class AdminTool_VisualCues : Window {
        /// <summary>
        /// Its work only waits, and its completion handler runs on the UI thread, where the
        /// controls are filled in.
        /// </summary>
        private BackgroundWorker BackgroundLoad = new BackgroundWorker();
        /// <summary>
        /// Calls SaveVisualCues off the UI thread while the spinner grid is shown. Its completion
        /// handler reads SaveOk and SaveErrorMsg.
        /// </summary>
        private BackgroundWorker BackgroundSave = new BackgroundWorker();

        /// <summary>
        /// Stays false until LoadUi has finished, so the Checked events raised when LoadAllVCImages
        /// sets the Disabled boxes are not counted as user edits.
        /// </summary>
        private bool iLoaded = false;
        /// <summary>
        /// Written by the save worker and read by BackgroundSave_Completed. SaveSettings resets it
        /// to false before each run.
        /// </summary>
        private bool SaveOk = false;
        /// <summary>
        /// Tells BackgroundSave_Completed whether to close the window after a successful save: true
        /// when OK started the save, false when Apply did.
        /// </summary>
        private bool OkHit = false;
        private string SaveErrorMsg = "";
        /// <summary>
        /// Set by every call to PossiblyEnableApplyButton and cleared only by a successful save.
        /// While it is true, closing shows the unsaved-changes overlay unless CancelClicked is set.
        /// </summary>
        private bool OptionHasChanged = false;
        /// <summary>
        /// Set when a cue image is picked or disabled and reset after each save attempt. It is
        /// internal, so the code that opens this window can read it.
        /// </summary>
        internal bool VC_Changed = false;

        /// <summary>
        /// Pending image paths, one per cue. An empty string means the user has not touched that
        /// cue, so SaveSettingsInternally leaves the stored setting alone. A never-synched field
        /// holds "-" after its Disabled box is checked.
        /// </summary>
        private String sImgImThisRev = "";
        private String sImgImPreviousRev = "";
        private String sImgImNever = "";

        private String sImgBomThisRev = "";
        private String sImgBomPreviousRev = "";
        private String sImgBomNever = "";

        private String ImColName = "";
        private String BomColName = "";

        /// <summary>
        /// Set by Cancel and by Close Without Saving so that Window_Closing lets the window close
        /// even when changes are pending.
        /// </summary>
        private bool CancelClicked = false;

        public AdminTool_VisualCues() {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers are attached before RunWorkerAsync so that the load completion is never
        /// missed. The spinner text is set first so it shows during the wait.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            WinPositions.LoadWindowPosition(this);

            this.Title = ApplicationShared.MyLocalizer.TranslateThis("ERP Integration Settings: Visual Cues");
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Loading: Please wait...");

            BackgroundLoad.DoWork += BackgroundLoad_DoWork;
            BackgroundLoad.RunWorkerCompleted += BackgroundLoad_Completed;

            BackgroundSave.DoWork += BackgroundSave_DoWork;
            BackgroundSave.RunWorkerCompleted += BackgroundSave_Completed;

            BackgroundLoad.RunWorkerAsync();
        }
        private void BackgroundLoad_DoWork(object sender, DoWorkEventArgs e) {
            // Gives the window time to render the spinner grid before the UI-thread work in the
            // completion handler runs.
            System.Threading.Thread.Sleep(500);
        }
        private void BackgroundLoad_Completed(object sender, RunWorkerCompletedEventArgs e) {
            // Runs on the UI thread, because the worker was started from it, so LoadUi can touch
            // controls directly.
            LoadUi();

            HideBeginGrid();
            ShowMainGrid();

            // Setting Topmost and then clearing it brings the window to the front without leaving
            // it pinned above other windows.
            Topmost = true;
            Topmost = false;

            // Set only after LoadUi, so the checkbox events fired during loading are ignored.
            iLoaded = true;
        }
        private void LoadUi() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            LocalizeMe();
            LoadAllVCImages();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        /// <summary>
        /// Fills the four revision previews from the stored settings. A never-synched setting that
        /// is an empty string is shown as disabled: its box is checked, its picker button is turned
        /// off and no preview is set.
        /// </summary>
        private void LoadAllVCImages() {
            SetThisVCImage(imgImThisRev, ApplicationShared.GlobalSettings.VisualCues.ImSynchedImage);
            SetThisVCImage(imgImPreviousRev, ApplicationShared.GlobalSettings.VisualCues.ImOutOfDateImage);
            SetThisVCImage(imgBomThisRev, ApplicationShared.GlobalSettings.VisualCues.BomSynchedImage);
            SetThisVCImage(imgBomPreviousRev, ApplicationShared.GlobalSettings.VisualCues.BomOutOfDateImage);

            if (ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage == "") {
                checkVCImNever.IsChecked = true;
                btnVCImNever.IsEnabled = false;
            } else {
                SetThisVCImage(imgImNever, ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage);
            }

            if (ApplicationShared.GlobalSettings.VisualCues.BomNotSynchedImage == "") {
                checkVCBomNever.IsChecked = true;
                btnVCBomNever.IsEnabled = false;
            } else {
                SetThisVCImage(imgBomNever, ApplicationShared.GlobalSettings.VisualCues.BomNotSynchedImage);
            }
        }
        /// <summary>
        /// Sets every label, button caption and overlay text through the translator. It runs before
        /// the main grid is shown, so the user never sees untranslated text.
        /// </summary>
        private void LocalizeMe() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            lblItemMaster.Text = ApplicationShared.MyLocalizer.TranslateThis("Item Master");
            lblBOM.Text = ApplicationShared.MyLocalizer.TranslateThis("BOM");
            lblPleaseNote.Text = ApplicationShared.MyLocalizer.TranslateThis("Please note: any changes to the visual cues will not be visible until DaldeRio PDM is restarted.");
            lblSynchedIM.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched (This Revision)");
            lblOutOfDateIM.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched (Previous Revision)");
            lblNeverSynchedIM.Text = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");
            lblSynchedBOM.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched (This Revision)");
            lblOutOfDateBOM.Text = ApplicationShared.MyLocalizer.TranslateThis("Synched (Previous Revision)");
            lblNeverSynchedBOM.Text = ApplicationShared.MyLocalizer.TranslateThis("Never Synched");
            checkVCImNever.Content = ApplicationShared.MyLocalizer.TranslateThis("Disabled");
            checkVCBomNever.Content = ApplicationShared.MyLocalizer.TranslateThis("Disabled");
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
        private void ShowUnsavedChangesGrid() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // The overlay takes over Enter and Esc. Enter closes without saving and Esc cancels
            // the close. FadeMainGrid clears the main buttons' roles first so they do not compete.
            gridUnsavedChanges.IsEnabled = true;
            gridUnsavedChanges.Visibility = Visibility.Visible;
            btnUnsavedChangesClose.IsDefault = true;
            btnUnsavedChangesCancel.IsCancel = true;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void HideUnsavedChangesGrid() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Removes the overlay's Enter and Esc roles so they can return to the main grid's
            // buttons.
            gridUnsavedChanges.IsEnabled = false;
            gridUnsavedChanges.Visibility = Visibility.Hidden;
            btnUnsavedChangesClose.IsDefault = false;
            btnUnsavedChangesCancel.IsCancel = false;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void ShowMainGrid() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 1;
            // Enter is OK and Esc is Cancel.
            btnOk.IsDefault = true;
            btnCancel.IsCancel = true;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void FadeMainGrid() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Leaves the main grid visible at half opacity but disabled behind an overlay. Its
            // Enter and Esc roles are dropped so the overlay's buttons receive them.
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 0.5;
            btnOk.IsDefault = false;
            btnCancel.IsCancel = false;
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void HideMainGrid() {
            // Used during saving, when the spinner grid replaces the main grid entirely. Opacity
            // is reset so that a later ShowMainGrid does not inherit a faded state.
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
            // The same button is both default and cancel, so either Enter or Esc dismisses the
            // message.
            btnMsgOk.IsDefault = true;
            btnMsgOk.IsCancel = true;
        }
        private void HideMessage() {
            btnMsgOk.IsDefault = false;
            btnMsgOk.IsCancel = false;
            gridMsg.IsEnabled = false;
            gridMsg.Visibility = Visibility.Hidden;
        }
        private void checkChanged(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Only counts user edits, not the checkbox states set while loading.
            if (iLoaded) {
                PossiblyEnableApplyButton();
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        /// <summary>
        /// Every call marks the options as changed. settingsOk is always true, so the Apply button is
        /// always enabled and its tooltip is cleared.
        /// </summary>
        internal void PossiblyEnableApplyButton() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            OptionHasChanged = true;
            bool settingsOk = true;
            string toolMsg = "";

            if (settingsOk) {
                btnApply.IsEnabled = true;
                btnApply.ToolTip = null;
            } else {
                btnApply.IsEnabled = false;
                btnApply.ToolTip = toolMsg;
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Marks the close as deliberate so Window_Closing does not block it with the
            // unsaved-changes prompt.
            CancelClicked = true;
            this.Close();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void SaveSettings() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Copies the pending paths into the shared settings on the UI thread before the worker
            // starts. The worker therefore only persists values that are already in place.
            SaveSettingsInternally();

            // Clears any result from an earlier save so a stale success or error message cannot
            // carry over.
            SaveOk = false;
            SaveErrorMsg = "";
            // Hiding the main grid keeps Apply and OK from being clicked again while the worker is
            // busy. RunWorkerAsync would throw if it were called during a running save.
            HideMainGrid();
            lblSpinner.Text = ApplicationShared.MyLocalizer.TranslateThis("Saving: Please wait...");
            ShowBeginGrid();

            BackgroundSave.RunWorkerAsync();

            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        /// <summary>
        /// Copies only the cues the user touched. For example, if only sImgBomThisRev holds a path,
        /// BomSynchedImage changes and the other five settings keep their values. A "-" left by a
        /// Disabled box counts as a change and is written as is.
        /// </summary>
        private void SaveSettingsInternally() {
            if (sImgImThisRev != "") {
                ApplicationShared.GlobalSettings.VisualCues.ImSynchedImage = sImgImThisRev;
            }
            if (sImgImPreviousRev != "") {
                ApplicationShared.GlobalSettings.VisualCues.ImOutOfDateImage = sImgImPreviousRev;
            }
            if (sImgImNever != "") {
                ApplicationShared.GlobalSettings.VisualCues.ImNotSynchedImage = sImgImNever;
            }

            if (sImgBomThisRev != "") {
                ApplicationShared.GlobalSettings.VisualCues.BomSynchedImage = sImgBomThisRev;
            }
            if (sImgBomPreviousRev != "") {
                ApplicationShared.GlobalSettings.VisualCues.BomOutOfDateImage = sImgBomPreviousRev;
            }
            if (sImgBomNever != "") {
                ApplicationShared.GlobalSettings.VisualCues.BomNotSynchedImage = sImgBomNever;
            }
        }
        private void BackgroundSave_DoWork(object sender, DoWorkEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // SaveVisualCues reports success as a bool. A false result leaves an error text for
            // the completion handler to show.
            SaveOk = ApplicationShared.GlobalSettings.VisualCues.SaveVisualCues();
            if (!SaveOk) {
                SaveErrorMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to update visual cues");
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void BackgroundSave_Completed(object sender, RunWorkerCompletedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            // The pending paths are cleared whether or not the save succeeded. By this point
            // SaveSettingsInternally has already copied them into the shared settings.
            VC_Changed = false;
            sImgImThisRev = "";
            sImgImPreviousRev = "";
            sImgImNever = "";
            sImgBomThisRev = "";
            sImgBomPreviousRev = "";
            sImgBomNever = "";
            HideBeginGrid();
            ShowMainGrid();
            // On success, Apply is disabled and the changed flag is cleared, so Window_Closing
            // lets the Close go through when OK started the save. On failure, both stay as they
            // were and the main grid is faded behind the error message.
            if (SaveOk) {
                btnApply.IsEnabled = false;
                OptionHasChanged = false;
                if (OkHit) {
                    Close();
                }
            } else {
                FadeMainGrid();
                ShowMessage(ApplicationShared.MyLocalizer.TranslateThis("ERROR SAVING"), SaveErrorMsg);
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void btnApply_Click(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Clears the flag so that a save started by Apply leaves the window open even if an
            // earlier OK save failed.
            OkHit = false;
            SaveSettings();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // If Apply is enabled, OK saves and then closes. If changes exist but Apply is off,
            // the user is asked whether to drop them. Otherwise the window just closes.
            if (btnApply.IsEnabled) {
                OkHit = true;
                SaveSettings();
            } else if (OptionHasChanged) {
                FadeMainGrid();
                ShowUnsavedChangesGrid();
            } else {
                Close();
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void btnMsgOk_Click(object sender, RoutedEventArgs e) {
            HideMessage();
            // Restores full opacity and Enter/Esc roles after FadeMainGrid was applied for the
            // error message.
            ShowMainGrid();
        }
        /// <summary>
        /// Each picker button passes its own pending field by reference. That field, and with it
        /// Apply, changes only when an accepted file is chosen.
        /// </summary>
        private void SetVCImage(Image im, ref string fullFile) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // If the user cancels or picks a file outside the folder, the pending value for this
            // icon stays as it was, as does its preview.

            string schemaDir;
            // The picker starts in the IMG subfolder of the folder returned for the SCHEMA_DIR
            // option, and this folder is also the only one accepted.
            schemaDir = MyMwPdmApi.GetOption("SCHEMA_DIR");

            string initDir = Path.Combine(schemaDir, "IMG");

            string title = ApplicationShared.MyLocalizer.TranslateThis("Select a Visual Cue");
            string filter = ApplicationShared.MyLocalizer.TranslateThis("Image Files") + " (*.bmp;*.ico;*.jpg;*.png)|*.bmp;*.ico;*.jpg;*.png";

            string file = MyMwPdmApi.SelectAFile(initDir, filter, title);
            if (!String.IsNullOrEmpty(file) && !String.IsNullOrWhiteSpace(file)) {

                // The file must be inside the SCHEMA_DIR\IMG folder, and the comparison ignores
                // case. For example, with initDir "C:\Schema\IMG", the file "c:\schema\img\ok.png"
                // is accepted, but "C:\Other\ok.png" or "C:\Schema\IMG2\ok.png" is refused with
                // a message.
                if (file.ToUpper().IndexOf((initDir + Path.DirectorySeparatorChar).ToUpper()) == 0) {
                    SetThisVCImage(im, file);
                    VC_Changed = true;
                    fullFile = file;
                    // Enables Apply and marks the options as changed so that closing without
                    // saving is caught.
                    PossiblyEnableApplyButton();
                } else {
                    MessageBox.Show(ApplicationShared.MyLocalizer.TranslateThis("Please select an image in the SCHEMA\\IMG folder"));
                }
            }
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void SetThisVCImage(Image im, string file) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // All preview updates go through the shared ApplicationShared.SetThisImage helper. The
            // same helper serves both the loaded settings and new picks.
            ApplicationShared.SetThisImage(im, file);
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void btnUnsavedChangesCancel_Click(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Returns to the main grid with full opacity and its Enter/Esc roles.
            HideUnsavedChangesGrid();
            ShowMainGrid();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void btnUnsavedChangesClose_Click(object sender, RoutedEventArgs e) {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Bypasses the unsaved-changes check in Window_Closing, so the pending edits are
            // dropped.
            CancelClicked = true;
            this.Close();
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private void checkVCImNever_Checked(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                // Disabling a cue clears its preview and stores "-" as the pending value.
                // SaveSettingsInternally then writes "-" into ImNotSynchedImage.
                btnVCImNever.IsEnabled = false;
                imgImNever.Source = null;
                sImgImNever = "-";
                VC_Changed = true;
                PossiblyEnableApplyButton();
            }
        }
        private void checkVCImNever_UnChecked(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                // Re-enables the picker but leaves the pending value as it was. The stored cue
                // changes only once a new image is picked.
                btnVCImNever.IsEnabled = true;
                PossiblyEnableApplyButton();
            }
        }
        private void checkVCBomNever_Checked(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                // Same as the Item Master case: the preview is cleared and "-" is written to
                // BomNotSynchedImage on save.
                btnVCBomNever.IsEnabled = false;
                imgBomNever.Source = null;
                sImgBomNever = "-";
                VC_Changed = true;
                PossiblyEnableApplyButton();
            }
        }
        private void checkVCBomNever_UnChecked(object sender, RoutedEventArgs e) {
            if (iLoaded) {
                // Re-enables the BOM picker and leaves the pending value untouched.
                btnVCBomNever.IsEnabled = true;
                PossiblyEnableApplyButton();
            }
        }

        /// <summary>
        /// Each of the six picker buttons pairs one preview image with its own pending path field.
        /// </summary>
        private void btnVCImThisRev_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgImThisRev, ref sImgImThisRev);
        }
        private void btnVCImPreviousRev_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgImPreviousRev, ref sImgImPreviousRev);
        }
        private void btnVCImNever_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgImNever, ref sImgImNever);
        }
        private void btnVCBomThisRev_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgBomThisRev, ref sImgBomThisRev);
        }
        private void btnVCBomPreviousRev_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgBomPreviousRev, ref sImgBomPreviousRev);
        }
        private void btnVCBomNever_Click(object sender, RoutedEventArgs e) {
            SetVCImage(imgBomNever, ref sImgBomNever);
        }

        private void SetAllButtonWidths() {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // One list is reused for each group. Each group is cleared, filled and passed to
            // MatchButtonWidth so that the buttons within a group share a width.
            List<Button> list = new List<Button>();
            // main buttons
            list.Clear();
            list.Add(btnOk);
            list.Add(btnApply);
            list.Add(btnCancel);
            ApplicationShared.MatchButtonWidth(list);

            // unsaved changes buttons
            list.Clear();
            list.Add(btnUnsavedChangesCancel);
            list.Add(btnUnsavedChangesClose);
            ApplicationShared.MatchButtonWidth(list);
            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Every close route ends here, including the title-bar close button. A deliberate
            // cancel always passes. Otherwise, pending changes stop the close and bring up the
            // unsaved-changes overlay.
            if (!CancelClicked) {
                if (OptionHasChanged) {
                    FadeMainGrid();
                    ShowUnsavedChangesGrid();
                    e.Cancel = true;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            // Pairs with LoadWindowPosition in Window_Loaded, so the window reopens where it was
            // last closed.
            WinPositions.SaveWindowPosition(this);
        }
    }
}
