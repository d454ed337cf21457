/*
 * Lazily creates one shared instance that fetches and caches the current user's permission flags
 * and filter lists. On construction it posts a configuration request through RequestDelegate and
 * parses the XML reply. Flags are read from attributes of a Configurations element, and filters
 * from every Filter element. Callers use GetInstance and then read the properties. DestroyInstance
 * drops the cache, so the next GetInstance sends the request again.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using System.Text;

namespace LorriNor
{
    /// <summary>
    /// Every field is set only by GetPrivilegeConfigurations, which runs once per instance in the
    /// private constructor.
    /// </summary>
    class PrivilegeCheck
    {
        /// <summary>
        /// This stays null until the first GetInstance call and is reset to null by
        /// DestroyInstance.
        /// </summary>
        private static PrivilegeCheck pcheck = null;
        bool m_bCanSecure = false;
        bool m_bCanLock = false;
        bool m_bCanCheck = false;
        bool m_bCanIssue = false;
        bool m_bCanModifySummary = false;
        bool m_bCanChangeUnits = false;
        bool m_bIsRootProject = false;

        public bool CANLOCK
        {
            get { return m_bCanLock; }
        }
        public bool CANSECURE
        {
            get { return m_bCanSecure; }
        }
        public bool CANCHECK
        {
            get { return m_bCanCheck; }
        }
        public bool CANISSUE
        {
            get { return m_bCanIssue; }
        }
        public bool CANCHANGEUNIT
        {
            get { return m_bCanChangeUnits; }
        }
        public bool CANMODIFYSUMMARY
        {
            get { return m_bCanModifySummary; }
        }

        public bool ISROOTPROJECT
        {
            get { return m_bIsRootProject; }
        }

        /// <summary>
        /// Keys are filter titles and values are filter names, kept sorted by title.
        /// </summary>
        SortedDictionary<string, string> m_FilterNames = new SortedDictionary<string, string>();
        /// <summary>
        /// In the no-filter case this field is reassigned to m_FilterNames, so FILTERS and
        /// DEFAULTFILTER then return the same dictionary object.
        /// </summary>
        SortedDictionary<string, string> m_DefultFilter = new SortedDictionary<string, string>();

        public SortedDictionary<string, string> FILTERS
        {
            get { return m_FilterNames; }
        }

        public SortedDictionary<string, string> DEFAULTFILTER
        {
            get { return m_DefultFilter; }
        }

        public static PrivilegeCheck GetInstance()
        {
            if (pcheck == null)
            {
                pcheck = new PrivilegeCheck();
            }
            return pcheck;
        }

        private PrivilegeCheck()
        {
            GetPrivilegeConfigurations();
        }

        /// <summary>
        /// This does not clear the flags or filters of an instance a caller already holds; it only
        /// forces a fresh fetch on the next GetInstance.
        /// </summary>
        public static void DestroyInstance()
        {
            pcheck = null;
        }

        private void GetPrivilegeConfigurations()
        {
            StringBuilder sb = new StringBuilder();
            // If the post fails, nothing below runs: every flag stays false and both filter
            // dictionaries stay empty.
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.TELVOVIA_MAIN,
                                                          CommonUtil.GET_CONFIGURATION_REQUEST_METHOD,
                                                          null,
                                                          sb,
                                                          true))
            {
                XPathDocument xPathDoc = new XPathDocument(new StringReader(sb.ToString()));
                XPathNavigator xpn_root = xPathDoc.CreateNavigator();
                // The descendant axis matches a Configurations element at any depth, and
                // SelectSingleNode takes the first one in document order.
                XPathExpression xpe = XPathExpression.Compile("//Configurations");
                XPathNavigator xpn = xpn_root.SelectSingleNode(xpe);

                // An exception thrown here escapes the constructor, so GetInstance throws and
                // pcheck stays null.
                if (xpn == null)
                {
                    throw new System.Exception("Failed to locate Configuration node");
                }

                string secureFlag = string.Empty;
                string lockFlag = string.Empty;
                string checkFlag = string.Empty;
                string issueFlag = string.Empty;
                string modifysummaryFlag = string.Empty;
                string changeUnitFlag = string.Empty;
                string isrootproject = string.Empty;

                // GetAttribute returns an empty string for a missing attribute, so an absent flag
                // later evaluates to false.
                secureFlag = xpn.GetAttribute(CommonUtil.CAN_SECURE, "");
                checkFlag = xpn.GetAttribute(CommonUtil.CAN_CHECK, "");
                lockFlag = xpn.GetAttribute(CommonUtil.CAN_LOCK, "");
                issueFlag = xpn.GetAttribute(CommonUtil.CAN_ISSUE, "");
                modifysummaryFlag = xpn.GetAttribute(CommonUtil.CAN_MODIFY_SUMMARY, "");
                changeUnitFlag = xpn.GetAttribute(CommonUtil.CAN_CHANGEUNIT, "");
                isrootproject = xpn.GetAttribute(CommonUtil.IS_ROOT_PROJECT, "");

                // This selects all Filter elements in the whole reply, not only those inside the
                // Configurations element.
                XPathExpression xpe_filter = XPathExpression.Compile("//Filter");
                XPathNodeIterator xpathiter = xpn_root.Select(xpe_filter);
                if (xpathiter.Count == 0)
                {
                    m_FilterNames.Add(CommonUtil.MAJOYEQUIP_TITLE, CommonUtil.MAJOYEQUIP_NAME);
                    // The fallback entry becomes both the only filter and the only default.
                    m_DefultFilter = m_FilterNames;
                }
                else
                {
                    while (xpathiter.MoveNext())
                    {
                        XPathNavigator xpn_filter = xpathiter.Current;

                        string defName = string.Empty;
                        string defDescription = string.Empty;
                        string defDefault = string.Empty;

                        defName = xpn_filter.GetAttribute(CommonUtil.NAME, "");
                        defDescription = xpn_filter.GetAttribute(CommonUtil.TITLE, "");
                        // SortedDictionary.Add throws on a duplicate key, so two Filter elements
                        // with the same title make construction fail. Filter elements with no
                        // title share the empty-string key, so a second one also throws.
                        m_FilterNames.Add(defDescription, defName);

                        defDefault = xpn_filter.GetAttribute("Default", "");
                        // Only an exact, case-sensitive match with CommonUtil.ONE marks a default.
                        // For example, with three filters where only one has a matching Default
                        // value, FILTERS holds three entries and DEFAULTFILTER holds one.
                        if (defDefault.Equals(CommonUtil.ONE))
                        {
                            m_DefultFilter.Add(defDescription, defName);
                        }
                    }

                    // If filters exist but none is marked as default, the fallback is added to the
                    // defaults only and not to FILTERS.
                    if (m_DefultFilter.Count == 0)
                    {
                        m_DefultFilter.Add(CommonUtil.MAJOYEQUIP_TITLE, CommonUtil.MAJOYEQUIP_NAME);
                    }
                }

                // Each permission flag is true only when its attribute equals CommonUtil.ONE
                // exactly, using an ordinal, case-sensitive comparison.
                if (secureFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanSecure = true;
                }
                else
                {
                    m_bCanSecure = false;
                }

                if (lockFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanLock = true;
                }
                else
                {
                    m_bCanLock = false;
                }
                if (checkFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanCheck = true;
                }
                else
                {
                    m_bCanCheck = false;
                }
                if (issueFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanIssue = true;
                }
                else
                {
                    m_bCanIssue = false;
                }
                if (changeUnitFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanChangeUnits = true;
                }
                else
                {
                    m_bCanChangeUnits = false;
                }
                if (modifysummaryFlag.Equals(CommonUtil.ONE))
                {
                    m_bCanModifySummary = true;
                }
                else
                {
                    m_bCanModifySummary = false;
                }
                // Unlike the flags above, this comparison ignores case.
                if (string.Compare(isrootproject, CommonUtil.ONE, true) == 0)
                {
                    m_bIsRootProject = true;
                }
                else
                {
                    m_bIsRootProject = false;
                }
            }
        }
    }
}
