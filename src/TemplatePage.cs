/*
 * Holds four string ids describing a template page.
 */
namespace LorriNor
{
	internal struct TemplatePage
	{
		public string m_ObjectId;
		public string m_TemplateId;
		public string m_TemplatePageId;
		public string m_Name;

		public TemplatePage(string oId, string tId, string tpId, string nStr)
		{
			m_ObjectId = oId;
			m_TemplateId = tId;
			m_TemplatePageId = tpId;
			m_Name = nStr;
		}
	}
}
