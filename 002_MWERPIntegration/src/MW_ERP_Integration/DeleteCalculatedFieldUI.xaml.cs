/*
 * Supplies the text and commands for a view that confirms deleting a calculated field. The view
 * model translates its four captions through the shared localizer on first read and holds the
 * field name passed at construction. Its OK and Cancel commands raise the OKClicked and
 * CancelClicked events that callers subscribe to, while the control itself only loads its markup.
 */
using System;
using System.Windows.Controls;

namespace MW_ERP_Integration {
    /// <summary>
    /// A custom WPF UserControl for confirming the deletion of a calculated field.
    /// </summary>
    public partial class DeleteCalculatedFieldUI : UserControl {

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteCalculatedFieldUI"/> class.
        /// </summary>
        public DeleteCalculatedFieldUI() {
            InitializeComponent();
        }
    }

    /// <summary>
    /// A view model for the DeleteCalculatedFieldUI.
    /// </summary>
    public class DeleteCalculatedFieldViewModel {
        /// <summary>
        /// An empty string marks a caption not yet translated; if the localizer itself returns an
        /// empty string, the lookup is repeated on every read.
        /// </summary>
        private string title = "";
        private string msg = "";
        private string yesButton = "";
        private string noButton = "";
        private string name = "";

        public string Title {
            get {
                if (title == "")
                    title = ApplicationShared.MyLocalizer.TranslateThis("Confirm Delete - ");

                return title;
            }
        }

        public string Message {
            get {
                if (msg == "")
                    msg = ApplicationShared.MyLocalizer.TranslateThis("Are you sure you would like to delete this field?");

                return msg;
            }
        }

        public string YesButton {
            get {
                if (yesButton == "")
                    yesButton = ApplicationShared.MyLocalizer.TranslateThis("Yes - Delete");

                return yesButton;
            }
        }

        public string NoButton {
            get {
                if (noButton == "")
                    noButton = ApplicationShared.MyLocalizer.TranslateThis("No - Cancel");

                return noButton;
            }
        }

        public string Name { get { return name; } }

        public event EventHandler<EventArgs> OKClicked;
        /// <summary>
        /// Raised with empty arguments; with no subscribers, pressing the button has no effect.
        /// </summary>
        private void OnOkClicked() {
            OKClicked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> CancelClicked;
        private void OnCancelClicked() {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;

        /// <summary>
        /// Each command is created on its first read and then reused, so every binding gets the
        /// same instance.
        /// </summary>
        public RelayCommand CmdOk {
            get {
                if (cmdOk == null)
                    cmdOk = new RelayCommand(OnOkClicked);

                return cmdOk;
            }
        }

        public RelayCommand CmdCancel {
            get {
                if (cmdCancel == null)
                    cmdCancel = new RelayCommand(OnCancelClicked);

                return cmdCancel;
            }
        }

        /// <summary>
        /// The name is stored as given and exposed read-only through Name; nothing here changes it
        /// later.
        /// </summary>
        public DeleteCalculatedFieldViewModel(string _name) {
            name = _name;
        }
    }
}
