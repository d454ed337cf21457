#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ExcelBandage;
using Microsoft.Office.Interop.Excel;
using System.Linq;
using LorriNor.WorksheetContextManager;

#endregion

namespace LorriNor
{
	/// <summary>
	/// The class used to record Page content information
	/// </summary>
	internal partial class Page : IDisposable
	{
		#region properties

		/// <summary>
		/// Holds every range-based area created for the page. Dispose falls back to it when there
		/// is no repeat list.
		/// </summary>
		private Model m_valueAreas = new Model();

		//region def ID-> ControlRangeBlock
		private Hashtable m_groups = new Hashtable();

		//annotation -> ArrayList
		private ArrayList m_annotations = new ArrayList();

		//sketch ->	ArrayList
		private ArrayList m_sketchAreas = new ArrayList();

		private bool m_bRepeatAreasOnSameRows = true;

		private bool m_bScoped = true;

		private ArrayList m_selectedFields = new ArrayList();

		/// <summary>
		/// Stays ERROR until a CLRepeatRange property is parsed, and UpdateWholePage does nothing
		/// while it is ERROR.
		/// </summary>
		private int m_repeatType = CommonUtil.ERROR;

		private double m_dColumnRatio = 1;

		private ArrayList m_repeatRanges = new ArrayList();

		/// <summary>
		/// A helper class for traversing the xml file
		/// </summary>
		private XPathHelper m_xmlHelper = XPathHelper.GetInstance();

		// Map area object -> shape or offset info, including area top, height; shape id and name, visible or not etc.
		private Hashtable m_fieldShapeInfo = new Hashtable();

		//Stock area top border for repeating areas
		private ArrayList m_RepeatAreaBorders = new ArrayList();

		//Map from valueareaId to Topborderstyle of the second row
		private Dictionary<string, object> m_fieldIdToTopBorderStyleMapping = new Dictionary<string, object>();

		//Map from valueareaId to Topborderweight of the second row
		private Dictionary<string, object> m_fieldIdToTopBorderWeightMapping = new Dictionary<string, object>();

		//Map from valueareaId to Topbordercolor of the second row
		private Dictionary<string, object> m_fieldIdToTopBorderColorMapping = new Dictionary<string, object>();

		//Message fields that are copied to empty space after an annotation delete
		private ArrayList m_copiedFields = new ArrayList();

		//Areas for which first column in a repeat area are stored Area RangeKey - Area
		private Dictionary<string, IArea> m_RepeatAreaFieldIdToAreaMapping = new Dictionary<string, IArea>();

		//Zoom value on the page.
		private double m_zoomValue = 100.0d;

		//Repeat info ccmm:rr-CCMM:RR
		private string m_repeatInfo = string.Empty;

		//key: FieldId, Value: numeric Id for a unit field
		private Hashtable m_UOMFieldIdNumericId = new Hashtable();

		//key: FieldId, Value: UOM type
		private Hashtable m_UOMType = new Hashtable();

		//key: RevisionId, Value: Revision Field Name
		private Hashtable m_RevisionProps = new Hashtable();

		//RangeName, DiagramId, PropertyName[,]{x,y}
		private List<string[]> m_BitMapProps = new List<string[]>();

		//Fields which msg service needs to add in repeat.
		private ArrayList m_initRepeatFields = new ArrayList();

		/// <summary>
		/// Key is the radio field id. The value is "!!"-joined segments that
		/// CreateFieldAreaFromNode splits again.
		/// </summary>
		private Dictionary<string, string> m_RadioProps = new Dictionary<string,string>();

		//Radio groups that have more than 2 values
		private List<RadioGroupArea> m_RadioGroupsWithLinkedFields = new List<RadioGroupArea>();

		/// <summary>
		/// Filled only with the keys "PageNumber" and "NumberofPages".
		/// </summary>
		Hashtable m_PageFields = new System.Collections.Hashtable();

		///Define all supported field tags
		private Hashtable m_SupportedFields = new System.Collections.Hashtable();

		//Map RadioGroup Id and RadioGroup Area
		private Dictionary<string, RadioGroupArea> m_RGAreas = new Dictionary<string, RadioGroupArea>();

		//Map checkbox Id and checkbox area
		private Dictionary<string, CheckboxShape> m_CBAreas = new Dictionary<string, CheckboxShape>();

		//ArrayList<UnitArea> preserves all UOM fields 
		private ArrayList m_UOMs = new ArrayList();
		private ArrayList m_Enumerations = new ArrayList();

		//Identifies the view for the page class 
		private string m_ClassViewName = "";
		public string CopyPasteBaseClass = "";

		// Store button qualifier list and strike qualifier hash-table
		//Buttonqualifier list is used to determine if a qualifier is button or not.
		private ArrayList m_ButtonQualifiers = new ArrayList();

		//Key is the qualifier Id, value is a hash-table consisting of Key: ExcelRangeObject(in which name) and Value: value to fill
		//Worksheet name: *P* means the qualifier value is in the page itself; other name means the value is in other worksheen 
		private Dictionary<string, Dictionary<string, string>> m_StrikeQualifierIDAndValuePair = new Dictionary<string, Dictionary<string, string>>();

		//key: qualifier ID; value: FieldIDs list
		private Dictionary<string, List<string>> m_QualifierIDAndLinkedFieldPair = new Dictionary<string, List<string>>();

		//key: qualifier ID; value: QualifierArea Object
		//Used in page sign off to find the value to fill to the qualifier fields. 
		private Dictionary<string, QualifierArea> m_QualifierAreas = new Dictionary<string, QualifierArea>();

		//Strike qualifier positions
		//Used when the qualifier is strike:
		//Key is the qualifier Id, value is a hash-table consisting of Key: the strike text's range address(A1 style, value is a ExcelRangeObject
		private Dictionary<string, Dictionary<string, string>> m_StrikeQualifierIDAndPositionPair = new Dictionary<string, Dictionary<string, string>>();




		#endregion

		#region constructor and destructor

		/// <summary>
		/// Constructor of Page
		/// </summary>
		/// <param name="id">Page ID</param>
		/// <param name="datasheetid">Datasheet ID</param>
		/// <param name="worksheet">Excel worksheet corresponding to the page</param>
		/// <param name="pageName">Page name(desplay name)</param>
		/// <param name="status">Datasheet status</param>
		public Page(string id, string datasheetid, Worksheet worksheet, string pageName, DatasheetStatus status)
		{
			m_ID = id;
			m_datasheetID = datasheetid;		
			m_worksheet = worksheet;
			
			m_pageName = pageName;
			m_status = status;

			m_PageIsDisposed = false;

			//Uses the page m_SupportedFields for the all rep types.
			m_SupportedFields.Add("showstringfield", FieldMessageTags.String);
			// Keys must stay lowercase because CreateFieldAreaFromNode lowercases the node name
			// before the lookup. Hashtable.Add throws on a repeated key.
			m_SupportedFields.Add("showrealfield", FieldMessageTags.Real);
			m_SupportedFields.Add("showintegerfield", FieldMessageTags.Integer);
			m_SupportedFields.Add("showrevision", FieldMessageTags.Revision);
			m_SupportedFields.Add("showunit", FieldMessageTags.Unit);
			m_SupportedFields.Add("showradiofield", FieldMessageTags.Radio);

			m_SupportedFields.Add("showboolfield", FieldMessageTags.Bool);
			m_SupportedFields.Add("showcheckfield", FieldMessageTags.CheckBox);
			m_SupportedFields.Add("showdatefield", FieldMessageTags.Date);
			m_SupportedFields.Add("showsketchfield", FieldMessageTags.Sketch);
			m_SupportedFields.Add("showannotationfield", FieldMessageTags.Annotation);
			//EXLADDINEB-99	Charm Grid: Add the qualifier field to check the UOV value
			m_SupportedFields.Add(CommonUtil.SHOWQUALIFIERFIELD.ToLower(), FieldMessageTags.Qualifier);

			setDefaultProtection(true);
		}

		/// <summary>
		/// Release the page
		/// </summary>
		public void Dispose()
		{
			// A second call returns at once. The protection manager is released only here, never
			// from the finalizer.
			if (m_PageIsDisposed == true)
			{
				return;
			}

			protectionManager.Dispose();

			Dispose(true);
			GC.SuppressFinalize(this);
			// The flag is set only after cleanup finishes, so if Dispose(true) throws, a later
			// call runs the cleanup again.
			m_PageIsDisposed = true;
		}

		/// <summary>
		/// Release the page resources
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Shared cleanup for Dispose() and the finalizer. Apart from the guarded clear, both
			// paths do the same work.
			if (disposing)
			{
				//dispose Field Shape Infomation
				m_fieldShapeInfo.Clear();//ID and datasheetID won't be released since Hashtable does not hold reference to any object
			}

			//dispose Field object
			if (m_ContListFields != null)
			{
				// Only ValueArea instances owned by this page are disposed. Repeat fields stored
				// under another page's name are skipped.
				foreach (IArea field in m_ContListFields)
				{
					ValueArea area = field as ValueArea;
					//EXLADDINEB 583: don't dispose repat fields since the repeat fields are stored in each tate.
					if (area != null && m_pageName.Equals(area.getPageName()))
					{
						area.dispose();
					}
				}
				m_ContListFields.Clear();
			}
			else
			{
				m_valueAreas.ApplyToAll(delegate(IArea area)
				{
					if (area != null)
					{
						area.dispose();
					}
				});
			}

			//dispose Annotation objcet
			if (m_annotations != null)
			{
				for (int i = 0; i < m_annotations.Count; i++)
				{
					AnnotationArea annotation = m_annotations[i] as AnnotationArea;
					if (annotation != null)
					{
						annotation.dispose();
					}
				}
			}
			m_annotations.Clear();

			//dispose Shape areas information
			m_fieldShapeInfo.Clear();

			// The worksheet is released last, after every area that uses it has been disposed.
			ExcelBandageBase.Release(m_worksheet, true);
		}

		/// <summary>
		/// Runs only if Dispose() was never called, because Dispose suppresses finalization.
		/// </summary>
		~Page()
		{
			Dispose(false);
		}

		#endregion

		#region field processing methods

		/// <summary>
		/// Builds one area from a message node. The index is the repeat line: NOREPEATINDEX for
		/// plain fields and 0 for the first repeat line. Any exception is traced and swallowed, so
		/// a bad node loses only its own field. An unknown node name finds no tag, the unboxing
		/// cast throws, and it lands in the same catch.
		/// </summary>
		private void CreateFieldAreaFromNode(System.Xml.XPath.XPathNavigator node, int index)
		{
			string gname = string.Empty;
			Range range = null;
			string id = string.Empty;
			IArea area = null;
			try
			{
				FieldMessageTags fieldType = (FieldMessageTags)(m_SupportedFields[node.Name.ToLower()]);
				switch (fieldType)
				{
					case FieldMessageTags.String:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						// For merged cells the area covers the whole merge block, not only its
						// top-left cell.
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new StringValueArea(id, range, m_datasheetID, this, index);
						break;
					case FieldMessageTags.Revision:
						id = node.GetAttribute("RevisionId", "");
						// The revision id maps to the range name stored from the Revision!
						// property.
						gname = (string)(m_RevisionProps[id]);
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						string fieldname = string.Empty;//Field name
						// Drops the first five characters, the length of "Field". For example,
						// "Field123" gives "123".
						fieldname = gname.Substring(5, gname.Length - 5);

						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new RevisionArea(fieldname, id, range, m_datasheetID, this, index);

						//EXLADDINEB 566
						if (index == 0)
						{
							if (m_RepeatAreaBorders.Contains(gname))
							{
								m_RepeatAreaBorders.Remove(gname);
							}
						}
						// The id becomes the field name, so the first-line mapping below is keyed
						// by field name rather than revision id.
						id = fieldname;
						break;
					case FieldMessageTags.Unit:
						id = node.GetAttribute("UnitId", "");
						// The unit id maps to a numeric id that serves as the range name. A
						// missing id throws on ToString and the field is skipped.
						gname = m_UOMFieldIdNumericId[id].ToString();
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new UnitArea(id, range, m_datasheetID, this, index);

						//EXLADDINEB 556
						if (index == 0)
						{
							if (m_RepeatAreaBorders.Contains(gname))
							{
								m_RepeatAreaBorders.Remove(gname);
							}
						}

						//EXLADDINEB290 Bug#73
						m_UOMs.Add(area);

						break;
					case FieldMessageTags.Radio:
						//EXLADDINEB463
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						if (index == 0)
						{
							if (m_RepeatAreaBorders.Contains(gname))
							{
								m_RepeatAreaBorders.Remove(gname);
							}
						}

						string radioProp;
						// An id with no Radio! property leaves radioProp null. Split then throws,
						// and the field is skipped.
						m_RadioProps.TryGetValue(id, out radioProp);
						string[] delim = { "!!" };
						string[] props = radioProp.Split(delim, StringSplitOptions.RemoveEmptyEntries);
						RadioGroupArea radioGroupArea = null;
						// The stored value has two or three parts, and three means a multi-value
						// group. Only that case passes part 2 and is tracked in
						// m_RadioGroupsWithLinkedFields.
						if (props.GetLength(0) > 2) // radio group has multiple values
						{
							//Area will be initialized till page setting
							radioGroupArea = new RadioGroupArea(m_datasheetID, this, id, props.GetValue(0).ToString(), props.GetValue(2).ToString());
							m_RadioGroupsWithLinkedFields.Add(radioGroupArea);
						}
						else
						{
							radioGroupArea = new RadioGroupArea(m_datasheetID, this, id, props.GetValue(0).ToString(), string.Empty);
						}
						// Radio groups live only in m_RGAreas and return before the common tail,
						// so they never enter m_valueAreas. A repeated id throws here.
						m_RGAreas.Add(id, radioGroupArea);
						radioGroupArea.SetValue(node, true);
						return;
					case FieldMessageTags.Real:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new RealValueArea(id, range, m_datasheetID, this, index);
						break;
					case FieldMessageTags.Bool:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new BoolValueArea(id, range, m_datasheetID, this, index);

						//EXLADDINEB 556
						if (index == 0)
						{
							if (m_RepeatAreaBorders.Contains(gname))
							{
								m_RepeatAreaBorders.Remove(gname);
							}
						}

						break;
					case FieldMessageTags.CheckBox:
						//EXLADDINEB301

						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;

						if (index == 0)
						{
							if (m_RepeatAreaBorders.Contains(gname))
							{
								m_RepeatAreaBorders.Remove(gname);
							}
						}

						CheckboxShape newcheckbox = new CheckboxShape(m_datasheetID, this, id);
						// Checkboxes likewise live only in m_CBAreas, and a repeated id throws.
						m_CBAreas.Add(id, newcheckbox);
						newcheckbox.SetValue(node);
						return;

					case FieldMessageTags.Date:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new DateValueArea(id, range, m_datasheetID, this, index);
						break;
					case FieldMessageTags.Integer:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						area = new IntegerValueArea(id, range, m_datasheetID, this, index);
						break;
					case FieldMessageTags.Sketch:
						id = node.GetAttribute("FieldId", "");
						gname = "Field" + id;
						range = m_worksheet.Range[gname];
						if (range == null)
						{
							return;
						}
						if ((bool)range.MergeCells)
						{
							range = range.MergeArea;
						}
						// Sketch areas take the page id and ratio instead of a repeat index. They
						// are also listed in m_sketchAreas for lookup by id and repeat index.
						area = new SketchArea(id, range, m_ID, m_dRatio, this);
						m_sketchAreas.Add(area);
						break;
					case FieldMessageTags.Annotation:
						// Annotations are skipped for a non-repeating page that has a document
						// node. Breaking with area null bypasses the common tail.
						if (m_docNode != null && m_repeatType == CommonUtil.NOREPEATINDEX)
						{
							break;
						}
						string mark = node.GetAttribute("Markup", "");

						//EXLADDINEB 292 bug#119
						bool bannotationIssuedIndicator = mark.Equals("1");
						// This is true when the page is not CURRENT and the markup is not "1", or
						// when the page is ISSUED and the markup is "1". On a CURRENT page it is
						// always false.
						bool bAnnotationOnCurrent = (m_status != DatasheetStatus.CURRENT && !bannotationIssuedIndicator) ||
													(m_status == DatasheetStatus.ISSUED && bannotationIssuedIndicator);
						//592736 & 677262
						AnnotationArea annotation = new AnnotationArea(bannotationIssuedIndicator, bAnnotationOnCurrent, m_dRatio, this);
						// Only annotations whose Init succeeds are kept.
						if (annotation.Init(m_worksheet, node))
						{
							m_annotations.Add(annotation);
						}
						break;
					case FieldMessageTags.Qualifier:
						//EXLADDINEB99 Begin
						QualifierArea qualifierarea = null;
						id = node.GetAttribute(CommonUtil.QUALIFIER_ID, CommonUtil.NOTHING);
						bool isSrike = true;
						// Ids listed in m_ButtonQualifiers are button qualifiers, and every other
						// id is a strike qualifier.
						if (m_ButtonQualifiers.Contains(id))
						{
							isSrike = false;
						}
						if (isSrike)//Strike Qualifier Type
						{
							SortedDictionary<string, Range> StrikeQualifierCell = new SortedDictionary<string, Range>();

							Dictionary<string, string> strikeQualifierPosition = new Dictionary<string, string>();

							Dictionary<string, string> strikeids = new Dictionary<string, string>();

							// A strike qualifier with no value map returns without creating any
							// area.
							if (m_StrikeQualifierIDAndValuePair.TryGetValue(id, out strikeids) == false) return; //If strike ids are not found and return. 

							foreach (string gn in strikeids.Keys)
							{
								range = m_worksheet.Range[gn];
								if (range != null)
								{
									// Keyed by the value to fill, so two ranges with the same
									// value throw.
									StrikeQualifierCell.Add(strikeids[gn], range);
							
									string Address = range.get_AddressLocal(Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

									strikeQualifierPosition.Add(Address, strikeids[gn]);
								}
							}
							//Adding the position and value attribute for strike Ids present in the page in the Dictionary.
							m_StrikeQualifierIDAndPositionPair.Add(id, strikeQualifierPosition);

							qualifierarea = new QualifierArea(m_datasheetID, id, this, StrikeQualifierCell);
							qualifierarea.ISRADIOBUTTON = false;
						}
						else //EXLADDINEB99
						{
							qualifierarea = new QualifierArea(m_datasheetID, id, this);
							qualifierarea.ISRADIOBUTTON = true;
						}
						if (qualifierarea != null)
						{
							m_QualifierAreas.Add(id, qualifierarea);
							qualifierarea.SetValue(node, true);
						}
						return;
					//EXLADDINEB99 End

					default:
						break;
				}

				if (area != null)
				{
					//EXLADDINEB384 Verify type is also needed
					if (m_repeatType == RepeatDirectionValues.Down ||
						m_repeatType == RepeatDirectionValues.Across)
					{
						if (m_ContListFields == null)
						{
							m_ContListFields = new List<IArea>();
						}
						if (!m_ContListFields.Contains(area))
						{
							m_ContListFields.Add(area);
						}
					}

					// Plain fields are initialised as such. When the page is not scoped they get
					// the read-only background.
					if (index == CommonUtil.NOREPEATINDEX)
					{
						area.Init(node, true);

						ValueArea valuearea = area as ValueArea;
						//EXLADDINEB-550
						if (valuearea != null && !SCOPED)
						{
							valuearea.SetReadOnlyBackGround();
						}
					}
					else
					{
						area.Init(node, false);
						//Repeat Field, hold copy only for first line
						if (index == 0)//for first line
						{
							//store information to be copied
							m_RepeatAreaFieldIdToAreaMapping.Add(id, area);
							SaveFirstLineBorder(range, id);
						}
					}
					//Store all fields
					m_valueAreas.Add(area);

					//EXLADDINEB386 To store enumeration field
					if (area is StringValueArea)
					{
						StringValueArea enumarea = area as StringValueArea;
                        // Each enumeration string area is listed once.
                        if (enumarea != null && enumarea.ISENUMERATION && !this.m_Enumerations.Contains(enumarea))
                        {
                            this.m_Enumerations.Add(enumarea);
                        }
                    }
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Create Field Failed: " + node.OuterXml + exc + ", " + exc.StackTrace);
			}
		}

		/// <summary>
		/// Pre-process repeating fields (Step of SetupPage.)
		/// </summary>
		/// <param name="fieldRange"></param>
		/// <param name="fieldId"></param>
		/// <param name="numericId"></param>
		/// <param name="fieldType">Field type (value/unit/revision/diagram)</param>
		private void PreProcessRepeatingField(Range fieldRange, string fieldId, string numericId, string fieldType)
		{		
			try
			{
				// Revision and radio fields are keyed by their numeric id when one is given. All
				// other fields use the field id.
				string fieldKey = fieldId;
				if (numericId.Length > 0)
				{
					if (fieldType == CommonUtil.REVISION || fieldType == CommonUtil.RADIOBOX)
					{
						fieldKey = numericId;
					}
				}
				// Only value fields save the first-line border.
				if (fieldType == CommonUtil.VALUE)
				{
					//store border style for repeat mode
					SaveFirstLineBorder(fieldRange, fieldKey);
				}
				//very hard, Element value will be set by AZMessage Service
				//EXLADDINEB 467
				bool bLockCell = m_status != DatasheetStatus.CURRENT || !SCOPED || m_bReadOnly;
				// The cell is locked when the datasheet is not CURRENT, the page is not scoped, or
				// the page is read-only.
				fieldRange.Locked = bLockCell;
			}
			catch (Exception exc)
			{
				throw new Exception("Pre-process repeating fields failed: " + exc.Message + exc.StackTrace);
			}
		}

		#endregion

		#region Firing value area control range

		/// <summary>
		/// Update Page by all xml nodes for this page.
		/// </summary>
		/// <param name="nodeList"></param>
        public void UpdateWholePage(List<XPathNavigator> nodeList) //EXL-8080,EXL-7744
        {
            // No change is made before the page is initialised, or while the repeat type was never
            // read from the sheet.
            if (nodeList == null || !m_bInit || m_repeatType == CommonUtil.ERROR)
            {
                return;
            }
            Hashtable removeScope; //key: from index; value:removed count;
            int lastCLIndexWithData;
            ArrayList addNodes = new ArrayList();
            // The local comment gives removeScope as start index to removed count. The other
            // outputs are the last index holding data and the nodes to add.
            PreparsePageUpdate(nodeList, out removeScope, out lastCLIndexWithData, out addNodes);//EXL-8080,EXL-7744
            if (removeScope.Count == 0 && addNodes.Count == 0)
            {//empty page
                return;
            }
            if (addNodes.Count > 0)
            {
                if (lastCLIndexWithData + 1 >= m_iRepeatCount)
                {
                    int count = lastCLIndexWithData + 1 - m_iRepeatCount;

                    //unselect
                    foreach (object obj in m_selectedFields)
                    {
                        IArea area = obj as IArea;
                        if (area != null)
                        {
                            area.ActionUnSelect();
                        }
                    }
                    if (m_repeatType == RepeatDirectionValues.Down && count > 0)
                    {
                        AddExtraRow(m_iRepeatCount, count, m_iRepeatCount);
                    }
                    else
                    {
                        AddExtraColumn(m_iRepeatCount, count, m_iRepeatCount);
                    }
                }
                // Applies the nodes that fall inside the now-existing lines and takes them out of
                // nodeList.
                UpdateFields(ref nodeList, lastCLIndexWithData); //EXL-8080,EXL-7744
            }
            if (removeScope.Count > 0)
            {
                // Removal runs after additions. Hashtable entries are not visited in index order.
                foreach (DictionaryEntry entry in removeScope)
                {
                    int startidx = (int)entry.Key;
                    int count = (int)entry.Value;
                    if (m_repeatType == RepeatDirectionValues.Down)
                    {
                        RemoveRow(startidx, count);
                    }
                    else
                    {
                        RemoveColumn(startidx, count);
                    }
                }
            }
        }

		/// <summary>
		/// Add or remove nodes according last column index with data
		/// </summary>
		/// <param name="nodeList"></param>
		/// <param name="lastCLIndexWithData"></param>
        private void UpdateFields(ref List<XPathNavigator> nodeList, int lastCLIndexWithData) //EXL-8080,EXL-7744
        {
            // Nodes with a parseable Index no greater than lastCLIndexWithData are applied in one
            // batch. Nodes without an index, or beyond it, stay in the caller's list.
            int index = 0;
            ArrayList tobeRemoved = new ArrayList();//EXL-8080,EXL-7744
            foreach (XPathNavigator node in nodeList)
            {
                string indexText = node.GetAttribute(CommonUtil.INDEX, CommonUtil.NOTHING);
                if (indexText != null && indexText.Length > 0 && int.TryParse(indexText, out index) && index <= lastCLIndexWithData)
                {
                    tobeRemoved.Add(node);//EXL-8080,EXL-7744
                }
            }
            //EXL-8080,EXL-7744 in once
            UpdateDatafieldValue(tobeRemoved);
            // Removal happens after the loop because changing a List during foreach throws.
            foreach (XPathNavigator node in tobeRemoved)
            {
                nodeList.Remove(node);
            }
        }

		/// <summary>
		/// Returns the target attribute of the first node that has it non-empty and whose attName
		/// equals attvalue, ignoring case. It returns an empty string if none matches. GetAttribute
		/// yields an empty string, not null, for a missing attribute.
		/// </summary>
		private string GetTargetValue(List<XPathNavigator> list, string attName, string attvalue, string tarattName)
		{
			string retValue = string.Empty;
			foreach (XPathNavigator node in list)
			{
				string temp = node.GetAttribute(tarattName, CommonUtil.NOTHING);
				if (temp.Length != 0)
				{ 
					string value = node.GetAttribute(attName, CommonUtil.NOTHING);
					if (string.Compare(value, attvalue, true) == 0)
					{
						retValue = temp;
						break;
					}
				}
			}

			return retValue;
		}

		/// <summary>
		/// Update single data field value(always with index)
		/// </summary>
		/// <param name="id"></param>
		/// <param name="iRepeatIndex"></param>
		/// <param name="node"></param>
		/// <param name="bInit"></param>
		public void UpdateDatafieldValue(string id, int iRepeatIndex, XPathNavigator node, bool bInit)
		{
			if (node == null)
			{
				return;
			}

			int messageTag;
			// A node name missing from the dictionary leaves the tag at 0 and falls to the default
			// branch.
			CommonUtil.FIELD_DICTIONARY.TryGetValue(node.Name, out messageTag);
			IArea area = null;

			switch (messageTag)
			{
				case 6://sketch
					try
					{
						// Value-change events are off while values are written, so programmatic
						// writes do not reach the handlers. They are re-registered in finally even
						// on failure.
						if (InteractiveMode)
						{
							UnregisterValueChangeEvent();
						}

						//Update the sketch info
						for (int iIndex = 0; iIndex < m_sketchAreas.Count; iIndex++)
						{
							SketchArea sArea = (SketchArea)m_sketchAreas[iIndex];
							if (string.Compare(sArea.ID, id, true) == 0)
							{
								int iSreIndex = sArea.REPEATINDEX;
								if (string.Compare(iSreIndex.ToString(), iRepeatIndex.ToString(), true) == 0)
								{
									area = sArea;
									break;
								}
							}
						}
						if (area != null)
						{
							area.SetValue(node, bInit);
						}
					}
					catch (Exception exc)
					{
						throw new Exception("Message Update Sketch <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					finally
					{
						if (InteractiveMode)
						{
							RegisterValueChangeEvent();
						}
					}
					break;
				case 9://radio groups

					try
					{
						RadioGroupArea radioGroupArea;
						// An unknown id leaves the area null, and the resulting exception is
						// wrapped below.
						m_RGAreas.TryGetValue(id, out radioGroupArea);
						radioGroupArea.SetValue(node, false);
					}
					catch (Exception exc)
					{
						throw new Exception("Message Update Radio group <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					break;
				//EXLADDINEB99	Charm Grid - To update Qualifier on fields change begin
				case 11://qualifier

					try
					{
						QualifierArea qualifierarea;
						m_QualifierAreas.TryGetValue(id, out qualifierarea);
						qualifierarea.SetValue(node, false);
					}
					catch (Exception exc)
					{
						throw new Exception("Message Update Qualifier <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					break;
				//EXLADDINEB99	Charm Grid - To update Qualifier on fields change end

				case 7://check box

					try
					{
						CheckboxShape newcheckbox;
						m_CBAreas.TryGetValue(id, out newcheckbox);
						newcheckbox.SetValue(node);
					}
					catch (Exception exc)
					{
						throw new Exception("Message Update Check box <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					break;
				case 10://show annotation
					try
					{
						ShowAnnotation(node);
					}
					catch (Exception exc)
					{
						throw new Exception("Message Show Annotation <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					break;
				case 12://delete annoatation
					try
					{
						DeleteAnnotation(node);
					}
					catch (Exception exc)
					{
						throw new Exception("Message Delete Annotation <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
					}
					break;
				default:
					Dictionary<IArea,IArea> areas = m_valueAreas.GetAreasByIdAndRepeatIndex(id, iRepeatIndex);
					if (areas != null)
					{
						try
						{
							if (InteractiveMode)
							{
								UnregisterValueChangeEvent();
							}
							foreach (KeyValuePair<IArea, IArea> keyvalue in areas)
							{
								if (keyvalue.Key != null)
								{
									area = keyvalue.Key;
									// Only the instance on the requested repeat line is updated.
									// The first area that accepts the value is restyled, and the
									// loop stops.
									if (iRepeatIndex == area.REPEATINDEX)
									{
										if (area.SetValue(node, bInit))
										{
											bool bSelected = false;
											if (m_selectedFields.Count != 0)
											{
												for (int fieldIndex = 0; fieldIndex < m_selectedFields.Count; fieldIndex++)
												{
													IArea sFarea = (IArea)m_selectedFields[fieldIndex];
													// Selection is matched by id, ignoring case, and not
													// by repeat line.
													if (sFarea.ID.Equals(area.ID, StringComparison.OrdinalIgnoreCase))
													{
														bSelected = true;
														break;
													}
												}
											}
											area.UpdateFieldStyle(bSelected, false, false);
											break;
										}
									}
								}
							}							
						}
						catch (Exception exc)
						{
							throw new Exception("Message Update <" + node.OuterXml + "> Failed: " + exc.Message + ", " + exc.StackTrace);
						}
						finally
						{
							if (InteractiveMode)
							{
								RegisterValueChangeEvent();
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Firing the value change event, pass all nodes to Field to update value
		/// </summary>
		/// <param name="nodes"></param>
		public void UpdateDatafieldValue(ArrayList nodes)
		{
			try
			{
				if (nodes != null)
				{
					// The worksheet is activated before any field is written.
					WORKSHEET.Activate();
					for (int i = 0; i < nodes.Count; i++)
					{
						XPathNavigator node = (XPathNavigator)nodes[i];
						string id = node.GetAttribute(CommonUtil.FIELDID, CommonUtil.NOTHING);//EXL-8080,EXL-7744
						if (id.Length == 0)
						{
							// The fallback ids apply only when the tag occurs after the first
							// character of the node name. A name that starts with it does not
							// match.
							if (node.Name.IndexOf(CommonUtil.REVISION, StringComparison.OrdinalIgnoreCase) > 0)
							{
								id = node.GetAttribute(CommonUtil.REVISIONID, CommonUtil.NOTHING);
							}
							else if (node.Name.IndexOf(CommonUtil.QUALIFIER, StringComparison.OrdinalIgnoreCase) > 0)
							{
								id = node.GetAttribute(CommonUtil.QUALIFIER_ID, CommonUtil.NOTHING);
							}
						}
						string indexText =  XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.INDEX);

						// A missing index means -1. An index that is not numeric makes int.Parse
						// throw.
						int rowindex = -1;
						if (indexText.Length != 0)
						{
							rowindex = int.Parse(indexText.ToString());
						}
						UpdateDatafieldValue(id, rowindex, node, false);
					}
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}

		/// <summary>
		/// Firing the value change event, pass all nodes to Field to update uom of value 
		/// </summary>
		/// <param name="nodes"></param>
		public void UpdateUnitfieldValue(ArrayList nodes)
		{
			try
			{
				// Does nothing before the page is initialised. A null list throws.
				if (m_bInit)
				{
					for (int i = 0; i < nodes.Count; i++)
					{
						XPathNavigator node = (XPathNavigator)nodes[i];
						string id = node.GetAttribute(CommonUtil.UNITID, CommonUtil.NOTHING);//"UnitId"
						//EXLADDINEB 583
						Dictionary<IArea,IArea> areas = m_valueAreas.GetById(id);
						foreach (KeyValuePair<IArea,IArea> keyvalue in areas)
						{
							UnitArea unitarea = keyvalue.Key as UnitArea;
							if (unitarea != null)
							{
								//EXLADDINEB 489
								if (unitarea.SetValue(node, false))
								{
									// The loop stops once one unit area accepts the value.
									break;//for unit field, only update one instance.
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
		}

		/// <summary>
		/// Firing the value change event, pass all nodes to Annotation to update value
		///  XPathNavigator(showAnnotationField) or (deleteAnnotationField)
		/// </summary>
		/// <param name="nodes"></param>
        public void UpdateAnnotation(ArrayList nodes)
        {
            try
            {
                if (m_bInit)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        XPathNavigator node = (XPathNavigator)nodes[i];
                        // Names are compared ignoring case. Any other node name is ignored.
                        if (string.Compare(node.Name, CommonUtil.DELETE_ANNOTATION_FIELD, true) == 0)
                        {
                            DeleteAnnotation(node);
                        }
                        else if (string.Compare(node.Name, CommonUtil.SHOWANNOTATIONFIELD, true) == 0)
                        {
                            ShowAnnotation(node);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

		#endregion
	}
}
