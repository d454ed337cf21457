using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using LorriNor.DatasheetPrinter;
using LorriNor.WorksheetContextManager;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    // Report, print, export, options, dimension set and units.
    internal partial class DatasheetFacade
    {
        // ---------- ad-hoc report ----------
        public void AddFields()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.AddFieldForReport();
            }
        }

        public void RemoveFields()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.DeleteFieldForReport();
            }
        }

        public void GenerateReport()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            try
            {
                datasheet.GenerateReport();
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to generate the report", ex, m_application.Hwnd);
            }
        }

        // ---------- print ----------
        public void Print()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            try
            {
                PrintDatasheets(new List<Datasheet> { datasheet });
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to print the datasheet", ex, m_application.Hwnd);
            }
        }

        /// <summary>Asks for the print options, then sends the printable workbook of the datasheets to Excel's print dialog.</summary>
        internal bool PrintDatasheets(IList<Datasheet> datasheets)
        {
            bool printed = false;
            // printed is set inside the action; when DSPrinter.Print returns false, so does this
            // method.
            InPrintStyle(datasheets, delegate { printed = DSPrinter.Print(datasheets); });
            return printed;
        }

        /// <summary>Makes the printable workbook of the current datasheet and leaves it open, without printing.</summary>
        public void CreateCdForPrint()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            try
            {
                // Set inside the action but activated only after InPrintStyle has put the view
                // style back.
                Excel.Workbook workbook = null;
                InPrintStyle(new List<Datasheet> { datasheet }, delegate
                {
                    MultiPageFormatter formatter = MultiPageFormatter.FromDatasheets(new List<Datasheet> { datasheet });
                    // With no pages no workbook is made and nothing is activated; pages run from 1
                    // to the total inclusive, e.g. 3 pages gives CreatePrintableWorkbook(1, 3).
                    if (formatter.TotalPageNumber > 0)
                    {
                        workbook = formatter.CreatePrintableWorkbook(1, formatter.TotalPageNumber);
                    }
                });
                if (workbook != null)
                {
                    workbook.Activate();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to create the copy for print", ex, m_application.Hwnd);
            }
        }

        /// <summary>Styles the datasheets' pages with the print settings while the action runs, then with the view settings again.</summary>
        private void InPrintStyle(IList<Datasheet> datasheets, Action action)
        {
            // Saved so the finally block puts it back to whatever it was before styling or the
            // action.
            bool screenUpdating = m_application.ScreenUpdating;
            try
            {
                // Print settings are loaded before any page is restyled; the finally block loads
                // the view settings again even when the action throws, so the pages are never left
                // in print style.
                GlobalConfig.GetInstance().Initialise(true);
                foreach (Datasheet datasheet in datasheets)
                {
                    // The flag is set before each restyle, so the style is built for the mode in
                    // force.
                    datasheet.PrintFormatted = true;
                    WithoutEvents(datasheet.UpdatePagesStyle);
                }
                action();
            }
            finally
            {
                GlobalConfig.GetInstance().Initialise(false);
                foreach (Datasheet datasheet in datasheets)
                {
                    datasheet.PrintFormatted = false;
                    WithoutEvents(datasheet.UpdatePagesStyle);
                }
                m_application.ScreenUpdating = screenUpdating;
            }
        }

        // ---------- export ----------
        public void ExportCurrentWorkbook()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            try
            {
                string shortTitle;
                // The default file name is the shortened title.
                datasheet.TruncateTitle(datasheet.TITLE, out shortTitle);
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.FileName = shortTitle;
                // Only .xlsm is offered, matching the macro-enabled format SaveCopy saves in.
                sfd.Filter = "Excel macro-enabled workbook(*.xlsm)|*.xlsm";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // The file is already saved at this point; the errors are only shown as a warning.
                Hashtable errors = SaveCopy(datasheet, sfd.FileName);
                if (errors.Count > 0)
                {
                    StringBuilder message = new StringBuilder("The datasheet was exported to " + sfd.FileName + " with these errors:");
                    foreach (DictionaryEntry error in errors)
                    {
                        message.Append(Environment.NewLine + error.Value);
                    }
                    MessageBox.Show(message.ToString(), CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to export the datasheet", ex, m_application.Hwnd);
            }
        }

        /// <summary>
        /// Saves the datasheet, every page built and validated, as an unprotected workbook that is no longer connected
        /// to the server; the open datasheet stays as it was. Returns the validation errors (field or unit key, message).
        /// </summary>
        internal Hashtable SaveCopy(Datasheet datasheet, string path)
        {
            // Remembered so this page can be activated again once every page has been built.
            Page current = datasheet.GetCurrentPage();
            Hashtable errors = new Hashtable();
            WithoutEvents(delegate
            {
                datasheet.InitAllPage();
                foreach (Page page in datasheet.PAGES)
                {
                    foreach (DictionaryEntry error in page.GenerateValidationForExport())
                    {
                        // Only the first message for each key is kept.
                        if (!errors.Contains(error.Key))
                        {
                            errors.Add(error.Key, error.Value);
                        }
                    }
                }
                if (current != null)
                {
                    current.WORKSHEET.Activate();
                }
            });
            Excel.Workbook workbook = datasheet.WORKBOOK;
            // A workbook never saved has an empty Path, so the datasheet's FULLPATH is used; when
            // that is null, the second save is skipped.
            string fullName = workbook.Path.Length > 0 ? workbook.FullName : datasheet.FULLPATH;
            using (new DatasheetUnprotector(datasheet))
            {
                foreach (Page page in datasheet.PAGES)
                {
                    // Set on every page for the time of the save and cleared in the finally block,
                    // even when SaveAs fails.
                    page.ExportOrSaveInProgress = true;
                }
                // Only the exported file is marked as not connected; the property is set back
                // right after the save.
                datasheet.SetConnectedProperty("0");
                try
                {
                    // After SaveAs Excel points the workbook at the new file, hence the second
                    // SaveAs below.
                    workbook.SaveAs(path, Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled);
                }
                finally
                {
                    datasheet.SetPropertyToConnected();
                    foreach (Page page in datasheet.PAGES)
                    {
                        page.ExportOrSaveInProgress = false;
                    }
                }
            }
            if (fullName != null)
            {
                // Excel would save a copy; here the workbook takes its own file back, so that it stays the datasheet's
                bool displayAlerts = m_application.DisplayAlerts;
                // Alerts are off so Excel does not ask before overwriting the datasheet's own
                // file; the earlier setting is put back after the save.
                m_application.DisplayAlerts = false;
                try
                {
                    workbook.SaveAs(fullName, Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled);
                }
                finally
                {
                    m_application.DisplayAlerts = displayAlerts;
                }
            }
            return errors;
        }

        /// <summary>Runs an action that builds or styles pages with Excel's events off, as the page activation does.</summary>
        private void WithoutEvents(Action action)
        {
            // The earlier setting is put back, so a nested call leaves events off for the outer
            // one.
            bool enableEvents = m_application.EnableEvents;
            m_application.EnableEvents = false;
            try
            {
                action();
            }
            finally
            {
                m_application.EnableEvents = enableEvents;
            }
        }

        // ---------- options ----------
        public void SetOption()
        {
            try
            {
                if (!OptionsDlg.ShowOptions())
                {
                    return;
                }
                Datasheet current = getCurrentDatasheet();
                // The options apply to every open datasheet, so each is restyled; the current one
                // is then brought to the front again.
                foreach (Datasheet datasheet in m_director.DATASHEETS)
                {
                    WithoutEvents(datasheet.UpdatePagesStyle);
                }
                if (current != null)
                {
                    current.BringToFront();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to apply the options", ex, m_application.Hwnd);
            }
        }

        // ---------- dimension set and units ----------
        /// <summary>Asks for a dimension set and changes the current datasheet to it; the set's name, or "" when none was changed.</summary>
        public string DimensionSet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return "";
            }
            try
            {
                string dimensionSet = datasheet.DimensionSet();
                // An empty name means nothing was changed; otherwise the datasheet and the ribbon
                // take the set together.
                if (dimensionSet.Length > 0)
                {
                    datasheet.DimSet = dimensionSet;
                    Connect.RibbonMgr.DimSet = dimensionSet;
                }
                return dimensionSet;
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to change the dimension set", ex, m_application.Hwnd);
                return "";
            }
        }

        public void DimensionUnits()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            try
            {
                datasheet.DimensionUnits();
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to change the unit", ex, m_application.Hwnd);
            }
        }
    }
}
