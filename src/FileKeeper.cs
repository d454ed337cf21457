using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace LorriNor
{
    /// <summary>
    /// Back up file information for data sheet changes.
    /// </summary>
    /// <remarks>
    /// The file path of each back up file is kept by its file name.
    /// </remarks>
    internal class FileKeeper
    {
        // to make it singleton
        private static FileKeeper fileKeeper;

        private Hashtable m_fileInfo;

        /// <summary>
        /// Private constructor for singleton
        /// </summary>
        private FileKeeper()
        {
            m_fileInfo = new Hashtable();
        }

        /// <summary>
        /// FileKeeper object accesser
        /// </summary>
        /// <returns></returns>
        public static FileKeeper GetInstance()
        {
            // Created on first call; later calls return the same instance.
            if (fileKeeper == null)
                fileKeeper = new FileKeeper();
            return fileKeeper;

        }

        /// <summary>
        /// retrieve the file path of the back up file with the given file name
        /// </summary>
        /// <param name="strFilename">file name of the back up file</param>
        /// <returns>file path of the back up file</returns>
        public string GetFilePath(string strFilename)
        {
            // Hashtable returns null for an unknown name, so this returns null rather than
            // throwing.
            return (string)m_fileInfo[strFilename];
        }

        /// <summary>
        /// set the back up file information for the given file name
        /// </summary>
        /// <param name="strFilename">file name of the back up file</param>
        /// <param name="strPath">file path of the back up file</param>
        public void SetFileInfo(string strFilename, string strPath)
        {
            // A repeated file name replaces the earlier path, so only the latest path is deleted
            // by Cleanup.
            if (!m_fileInfo.ContainsKey(strFilename))
            {
                m_fileInfo.Add(strFilename, strPath);
            }
            else
                m_fileInfo[strFilename] = strPath;
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~FileKeeper()
        {
            Cleanup(true);
        }

        internal void Cleanup(bool bDeleteDirectory)
        {
            if (m_fileInfo == null)
                return;

            //
            // never mind if the delete fails because the file is still on. it will be removed
            // during the reconnecting session.
            //
            foreach (System.Collections.DictionaryEntry item in m_fileInfo)
            {
                // A locked or protected file is skipped without error; its entry is still dropped
                // by Clear below.
                try
                {
                    if (File.Exists((string)item.Value))
                        File.Delete((string)item.Value);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }

            // Clear runs even when deletions failed, so those files are no longer tracked.
            m_fileInfo.Clear();

            char[] endingSlashes = { '\\' };

            if (bDeleteDirectory)
            {
                // The recursive delete removes everything under the temp path, including files
                // never registered here.
                string tempPath = GlobalConfig.GetInstance().TEMPPATH.TrimEnd(endingSlashes);
                try
                {
                    if (Directory.Exists(tempPath))
                        Directory.Delete(tempPath, true);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// remove the file information from the collection
        /// </summary>
        /// <param name="key">key value</param>
        internal void Remove(string key)
        {
            // Only the entry is dropped; the file stays on disk and Cleanup will not delete it.
            if (m_fileInfo.ContainsKey(key))
            {
                m_fileInfo.Remove(key);
            }
        }
    }
}
