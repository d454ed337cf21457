using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace LorriNor
{
    // Help, about and online documents; the engineering framework.
    internal partial class DatasheetFacade
    {
        // ---------- help and online documents ----------
        public void DatasheetHelp() { OpenHelpDocument(CommonUtil.HELP_PRODUCT, CommonUtil.DEFAULT_HELP_PRODUCT); }
        public void DatasheetTraining() { OpenHelpDocument(CommonUtil.HELP_TRAINING, CommonUtil.DEFAULT_HELP_TRAINING); }
        public void DatasheetSupport() { OpenHelpDocument(CommonUtil.HELP_SUPPORT, CommonUtil.DEFAULT_HELP_SUPPORT); }
        public void ContactSupport() { OpenHelpDocument(CommonUtil.HELP_CONTACTSUPPORT, CommonUtil.DEFAULT_HELP_CONTACTSUPPORT); }

        /// <summary>Opens the online documentation; its errors go to the caller (the ribbon shows them).</summary>
        public void OnlineDocs()
        {
            string address = HelpSetting(CommonUtil.HELP_ONLINEDOCS, CommonUtil.DEFAULT_HELP_ONLINEDOCS);
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || (uri.IsFile && !File.Exists(uri.LocalPath) && !Directory.Exists(uri.LocalPath)))
            {
                throw new FileNotFoundException("The online documentation cannot be found at \"" + address + "\".");
            }
            StartDocument(address);
        }

        public void AboutDlg() { RequestDelegate.GetInstance().AboutDialog(); }

        private void OpenHelpDocument(string name, string defaultDocument)
        {
            try
            {
                StartDocument(HelpSetting(name, defaultDocument));
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to open the help", ex, m_application.Hwnd);
            }
        }

        /// <summary>Where a help document is: the registry value of that name under HELPKEY, else the default.</summary>
        private static string HelpSetting(string name, string defaultDocument)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonUtil.HELPKEY))
            {
                string document = key == null ? null : key.GetValue(name) as string;
                return string.IsNullOrEmpty(document) ? defaultDocument : document;
            }
        }

        /// <summary>
        /// Opens a document or address with the program the system has for it, or, where the environment variable
        /// SHOWINSTEADOFOPEN is set, shows what would be opened.
        /// </summary>
        internal void StartDocument(string document)
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(CommonUtil.SHOWINSTEADOFOPEN)))
            {
                ShowMessageBox("Open: " + document);
                return;
            }
            Process.Start(document);
        }

        // ---------- the engineering framework ----------
        /// <summary>Publishes the open datasheets, or every datasheet of the workspace when none is open.</summary>
        public void FrameworkPublish()
        {
            List<int> oids = m_director.DATASHEETS.Select(ds => ds.Oid).Distinct().ToList();
            RunFrameworkJob(tef =>
            {
                if (oids.Count > 0)
                {
                    tef.FrameworkPublish(oids);
                }
                else
                {
                    tef.FrameworkPublish();
                }
            });
        }

        public void FrameworkFindDocumentsToPublish() { RunFrameworkJob(tef => tef.FrameworkFindDocumentsToPublish()); }
        public void FrameworkRetrieve() { RunFrameworkJob(tef => tef.FrameworkRetrieve()); }
        public void FrameworkToDoList() { RunFrameworkJob(tef => tef.FrameworkToDoList(m_application.Hwnd)); }
        public void FrameworkBrowser() { RunFrameworkJob(tef => tef.FrameworkBrowser()); }

        private void RunFrameworkJob(Action<TefSupport> job)
        {
            try
            {
                job(RequestDelegate.GetInstance().tefSupport);
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Framework", ex, m_application.Hwnd);
            }
        }
    }
}
