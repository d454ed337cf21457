/*
 * Reads attribute and element values out of XML through XPath, using one lazily created shared
 * instance. Most methods wrap any failure in a new Exception whose message names the tag or
 * attribute involved. GetNodesFromNodeList returns null instead, and ParsePagesFromServer lets
 * errors propagate.
 */
using System;
using System.Collections;
using System.Xml.XPath;

namespace LorriNor
{
    class XPathHelper
    {
        private static XPathHelper xpathHelper;
       
        //This is a singleton
        public static XPathHelper GetInstance()
        {
            // Created on the first call; later calls return the same object.
            if (xpathHelper == null)
                xpathHelper = new XPathHelper();
            return xpathHelper;
        }

        public string GetAttrValueFromDoc(XPathNavigator doc, string nodename, string attrname)
        {
            try
            {
                string value = string.Empty;
                // Matches attrname on any nodename element or its descendants anywhere in the
                // document: "Page" and "id" give "//Page//@id". Only the first match in document
                // order is read, and no match gives an empty string.
                string strFullXPath = "//" + nodename + "//@" + attrname;
                XPathNavigator xPathNavigator = doc.SelectSingleNode(strFullXPath);
                if (xPathNavigator != null)
                {
                    value = xPathNavigator.Value;
                }
                return value;
            }
            catch (Exception e)
            {
                // The new exception carries only the inner message, not the original exception.
                string errorMsg = "Parse Failure: Failed to retrieve " + attrname + " from tag " + nodename + " Error: " + e.Message;
                throw new Exception(errorMsg);
            }
        }

        public string GetAttrValueFromNode(XPathNavigator node, string attrname)
        {  
            try
            {
                // Reads an attribute of the node itself, with CommonUtil.NOTHING as the namespace.
                return node.GetAttribute(attrname, CommonUtil.NOTHING);
            }
            catch (Exception e)
            {
                string errorMsg = "Parse Failure: Failed to retrieve " + attrname + " from tag " + node.Name + " Error: " + e.Message;
                throw new Exception(errorMsg);
            }
        }

        public string GetInnerValueFromNode(XPathNavigator nav, string tagName)
        {
            try
            {
                string value = string.Empty;
                // The leading "//" searches from the document root, not from nav's position. The
                // result is the text content of the first match, or empty when there is none.
                XPathNavigator xPathNavigator = nav.SelectSingleNode("//" + tagName);
                if (xPathNavigator != null)
                {
                    value = xPathNavigator.Value;
                }
                return value;
            }
            catch (Exception e)
            {
                string errorMsg = "Parse Failure: Failed to retrieve nodelist from tag " + tagName + " Error: " + e.Message;
                throw new Exception(errorMsg);
            }
        }

        /// <summary>
        /// For each node whose attributes include name1 equal to value1, both compared ignoring
        /// case, fills a DummyData and adds it to valueList. Only attributes after the matching one
        /// are stored, each into dd.dummy at the index of its name in nameList; names not in
        /// nameList are skipped.
        /// </summary>
        public bool GetAttrValueFromNodeListA(XPathNodeIterator nodeList, string name1, string value1, ArrayList nameList, ArrayList valueList)
        {
            try
            {
                // The worst case is O(n^2)... sadly
                // valueList is an list to return data sets
                while (nodeList.MoveNext())
                {

                    // The clone lets the code move over attributes without moving the iterator's
                    // current node.
                    XPathNavigator node1 = nodeList.Current.Clone();
                    Boolean atr1Valid = false;
                    DummyData dd = new DummyData();

                    // first iterate to get atr1
                    while (node1.MoveToFirstAttribute())
                    {
                        // From an attribute node MoveToFirstAttribute returns false, so this loop
                        // checks only the first attribute and leaves node1 on it for the next
                        // loop.
                        if (string.Compare(node1.Name, name1, true) == 0 &&
                            string.Compare(node1.Value, value1, true) == 0)
                        {
                            atr1Valid = true;
                        }
                    }

                    // Second pass to get what belongs to value (name1, value1)
                    while (node1.MoveToNextAttribute())
                    {
                        if (string.Compare(node1.Name, name1, true) == 0 &&
                            string.Compare(node1.Value, value1, true) == 0)
                        {
                            atr1Valid = true;
                        }
                        else if (atr1Valid == true)
                        {

                            // this attribute belongs to value1
                            // store it to the object
                            for (int i = 0; i < nameList.Count; i++)
                            {
                                // This name test is case-sensitive, unlike the name1 test; the
                                // first matching index wins.
                                if (nameList[i].Equals(node1.Name))
                                {
                                    dd.dummy[i] = node1.Value;
                                    break;
                                }
                            }
                        }
                    }

                    // Nodes without the name1/value1 pair are not added, so valueList can gain
                    // fewer entries than nodeList has nodes.
                    if (atr1Valid == true)
                    {
                        // the value is what we are looking for
                        valueList.Add(dd);
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                string errorMsg = "Parse Failure: Failed to retrieve " + name1 + " from nodelist Error: " + e.Message;
                throw new Exception(errorMsg);
            }
        }

        public Boolean ParsePagesFromServer(string strResponse, ArrayList pageArray)
        {

            // Load to the xml doc
            XPathDocument xPathData = new XPathDocument(new System.IO.StringReader(strResponse));

            // Create a navigator to query with XPath
            XPathNavigator xPathNavigator = xPathData.CreateNavigator();

            // Load a node iterator
            XPathNodeIterator pageIterator = xPathNavigator.Select("//" + CommonUtil.PAGES);

            while (pageIterator.MoveNext())
            {

                // Retrieve template and object ids
                XPathNavigator pageNavigator = pageIterator.Current;
                // Each page element gives the templateId and objectId shared by all of its
                // children.
                string templateId = pageNavigator.GetAttribute(CommonUtil.TEMPLATEID, "");
                string objectId = pageNavigator.GetAttribute(CommonUtil.OBJECTID, "");

                // Load into the element iterator
                XPathNodeIterator childIterator = pageNavigator.SelectChildren(XPathNodeType.Element);

                // Loop through each element
                while (childIterator.MoveNext())
                {
                    XPathNavigator tableNavigator = childIterator.Current;
                    // Each child element becomes one TemplatePage with its own page id and name; a
                    // missing attribute reads as an empty string.
                    string pageId = tableNavigator.GetAttribute(CommonUtil.TEMPLATEPAGEID, "");
                    string pageName = tableNavigator.GetAttribute(CommonUtil.NAME, "");

                    // Create New UserPage object
                    TemplatePage userpage = new TemplatePage(objectId, templateId, pageId, pageName);
                    pageArray.Add(userpage);
                }
            }

            // Returns true whenever it does not throw; malformed XML throws from the XPathDocument
            // constructor.
            return true;
        }

        public ArrayList GetNodesFromNodeList(string attr, string value, System.Collections.Generic.List<XPathNavigator> ndlst)
        {
            try
            {
                // A null or empty attr, a null value or a null list returns null; an empty list
                // returns an empty ArrayList.
                if (attr != null && attr.Length > 0 && value != null && ndlst != null)
                {
                    ArrayList matchedNds = new ArrayList();
                    for (int i = 0; i < ndlst.Count; i++)
                    {
                        XPathNavigator nd = ndlst[i];
                        string ndatvalue = nd.GetAttribute(attr, CommonUtil.NOTHING);
                        // Case-sensitive exact comparison.
                        if (string.Compare(ndatvalue, value, false) == 0)
                        {
                            // a match
                            matchedNds.Add(nd);
                        }
                    }
                    return matchedNds;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Any exception also yields null.
                return null;
            }
        }
    }
}
