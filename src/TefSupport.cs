/*
 * Wraps a workspace's TEF project status and, for TEF projects, a framework client used to
 * publish, retrieve, revise and browse documents. The status is read once in the constructor, and
 * the framework client is created there only when isTefProject is true. Methods that use
 * m_framework therefore expect a TEF project.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace LorriNor
{
    internal class TefSupport
    {
        /// <summary>
        /// Kept for FrameworkToDoList, which builds its own task list from it.
        /// </summary>
        private object m_iWorkspace;

        /// <summary>
        /// Stays null unless the constructor found a TEF project.
        /// </summary>
        private AZCIGEFrameworkSvcs.AZCIGEFClientServices m_framework;

        private AZCGenericSvcs.Main m_genericServices = new AZCGenericSvcs.Main();

        private AZCGenericSvcs.EAZCTEFProjectStatus m_tefProjectStatus = AZCGenericSvcs.EAZCTEFProjectStatus.azTEFNotRegistered;

        internal TefSupport(object iWorkspace)
        {
            this.m_iWorkspace = iWorkspace;
            // Status is fixed at construction; later changes to the workspace are not seen by the
            // is* checks.
            this.m_tefProjectStatus = this.m_genericServices.TEFProjectStatus(iWorkspace);
            if (this.isTefProject())
            {   //Framework: 38000201 7CAF 422A A2E2 AA314A11A2A9 [Framework]
                m_framework = new AZCIGEFrameworkSvcs.AZCIGEFClientServices();
                m_framework.Initialize(iWorkspace);
            }
        }

        internal bool isClaimableProject()
        {
            return this.m_tefProjectStatus == AZCGenericSvcs.EAZCTEFProjectStatus.azTEFNotRegistered;
        }

        internal bool isConectivityClaimableProject()
        {
            return this.m_tefProjectStatus == AZCGenericSvcs.EAZCTEFProjectStatus.azTEFNotRegistered || this.m_tefProjectStatus == AZCGenericSvcs.EAZCTEFProjectStatus.azTEFProject;
        }

        internal bool isTefProject()
        {
            return this.m_tefProjectStatus != AZCGenericSvcs.EAZCTEFProjectStatus.azTEFNotRegistered && this.m_tefProjectStatus != AZCGenericSvcs.EAZCTEFProjectStatus.azTEFNotRegAsBuilt;
        }

        /// <summary>
        /// Both statuses accepted here also pass isTefProject, so m_framework exists whenever this
        /// returns true.
        /// </summary>
        internal bool isTefPreProject()
        {
            return this.m_tefProjectStatus == AZCGenericSvcs.EAZCTEFProjectStatus.azTEFAsBuiltPreProject || this.m_tefProjectStatus == AZCGenericSvcs.EAZCTEFProjectStatus.azTEFProject;
        }

        internal bool isTefReviseSupported()
        {
            // Checked first so SupportsFeature is not called on an uncreated framework.
            if(!this.isTefPreProject())
            {
                return false;
            }

            return m_framework.SupportsFeature("Revise");
        }

        internal void FrameworkPublish()
        {
            m_framework.Publish("");
        }

        /// <summary>
        /// Joins the ids with commas and no spaces, e.g. 3, 7, 9 gives "3,7,9"; an empty list gives
        /// "".
        /// </summary>
        internal void FrameworkPublish(List<int> oids)
        {
            StringBuilder oids_string = new StringBuilder();
            for (int i = 0; i < oids.Count; ++i)
            {
                if(i < (oids.Count - 1))
                {
                    oids_string.AppendFormat("{0},", oids[i]);
                }
                else
                {
                    oids_string.Append(oids[i].ToString());
                }
            }
            m_framework.Publish(oids_string.ToString());
        }

        internal void FrameworkFindDocumentsToPublish()
        {
            m_framework.FindDocsToPublish();
        }

        internal void FrameworkRetrieve()
        {
            m_framework.Retrieve();
        }

        /// <summary>
        /// Uses a fresh task list on the stored workspace rather than m_framework, then drops the
        /// reference.
        /// </summary>
        internal void FrameworkToDoList(int hwnd)
        {
            AZCIGEFrameworkSvcs.AZCTaskList tl = new AZCIGEFrameworkSvcs.AZCTaskList();
            tl.Initialize(this.m_iWorkspace);
            tl.Show(hwnd);
            tl = null;
        }

        internal void FrameworkBrowser()
        {
            m_framework.LaunchFrameworkBrowser();
        }

        /// <summary>
        /// Builds the id list the same way as FrameworkPublish, e.g. 5 and 8 give "5,8".
        /// </summary>
        internal void FrameworkRevise(List<int> oids)
        {
            StringBuilder oids_string = new StringBuilder();
            for (int i = 0; i < oids.Count; ++i)
            {
                if (i < (oids.Count - 1))
                {
                    oids_string.AppendFormat("{0},", oids[i]);
                }
                else
                {
                    oids_string.Append(oids[i].ToString());
                }
            }
            m_framework.Revise(oids_string.ToString());
        }

        internal void FrameworkRevise(string oid)
        {
            m_framework.Revise(oid);
        }
    }
}
