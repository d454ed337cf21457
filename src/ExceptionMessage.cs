using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using AZClientTools;

namespace LorriNor
{
    /// <summary>
    /// display Exception and collect all the exceptions
    /// </summary>
    internal class ExceptionMessage
    {
        /// <summary>
        /// try to make it singleton
        /// </summary>
        static private ExceptionMessage ExceptionMsg = null;

        /// <summary>
        /// Shared by every caller of the one instance and created together with it.
        /// </summary>
        static Globals m_Globals;

        /// <summary>
        /// obtain singleton
        /// </summary>
        /// <returns>ExceptionMessage singleton</returns>
        static public ExceptionMessage getInstance()
        {
            // The instance is created on first use without a lock.
            if (null == ExceptionMsg)
            {
                m_Globals = new Globals();

                ExceptionMsg = new ExceptionMessage();
            }
            return ExceptionMsg;
        }

        /// <summary>
        /// show message
        /// </summary>
        /// <param name="contextMsg">message from the context</param>
        /// <param name="ex">Exception to be displayed</param>
        /// <param name="parentHWND">parent window HWND</param>
        public void ShowMsg(string contextMsg, Exception ex, int parentHWND)
        {
            ((IGlobals)m_Globals).ShowErrorDialog(ex.Message, contextMsg,
                                      "Error", parentHWND);
        }
    }
}
