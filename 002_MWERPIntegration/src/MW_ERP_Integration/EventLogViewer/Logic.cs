/*
 * Gets the rows of a WPF DataGrid as CSV text and asks the user where to save a CSV file.
 * CopyAsCsvHandler copies the whole grid, with headers, through the system clipboard and reads it
 * back as CSV. PromptUserToSaveAFile returns the chosen path, or an empty string when none is
 * chosen. ExportGridToCsv pairs a file name with CSV text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

namespace MW_ERP_Integration.EventLogViewer
{
    public struct ExportGridToCsv
    {
        public string FileName { get; set; }
        public string CsvData { get; set; }

        public ExportGridToCsv(string fileName, string csvData)
        {
            FileName = fileName;
            CsvData = csvData;
        }
    }

    internal static class Logic
    {
        internal static string PromptUserToSaveAFile()
        {
            // Stays empty when the dialog is cancelled or gives a blank name, so callers get ""
            // and never null.
            string fileName = "";
            using (SaveFileDialog saveFile = new SaveFileDialog())
            {
                saveFile.Filter = "CSV (*.csv)|*.csv";
                // My Computer has no file-system path; the dialog takes its shell name.
                saveFile.InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
                DialogResult answer = saveFile.ShowDialog();
                if (answer == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFile.FileName) && !string.IsNullOrWhiteSpace(saveFile.FileName))
                    {
                        fileName = saveFile.FileName;
                    }
                }
            }

            return fileName;
        }

        internal static string CopyAsCsvHandler(System.Windows.Controls.DataGrid dg)
        {
            SharedCode.Log.TraceStart("EventLogViewer", "CopyAsCSVHandler");
            // Selecting every cell makes the copy cover the whole grid, not just the user's
            // current selection.
            dg.SelectAllCells();
            // Puts the column headers in the first CSV row.
            dg.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, dg);
            // Clears the temporary selection so the grid looks as it did before the copy.
            dg.UnselectAllCells();
            // Reads back the CSV format that the copy command placed on the clipboard, which
            // overwrites what the clipboard held before.
            String result = (String)System.Windows.Clipboard.GetData(System.Windows.DataFormats.CommaSeparatedValue);
            SharedCode.Log.TraceEnd("EventLogViewer", "CopyAsCSVHandler");
            return result;
        }
    }
}
