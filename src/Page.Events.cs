/*
 * Keeps a worksheet page's value areas in step with Excel events and with the page's layout data.
 * Qualifier metadata is parsed into the shared qualifier dictionaries. Bitmaps are placed onto
 * their cells, and open or compare page requests are posted. Page update nodes are pre-split into
 * delete-row runs and show-field nodes, and repeat instances are shifted or cloned. The event
 * handlers read and change the same state: m_valueAreas, m_selectedFields and m_QualifierAreas,
 * from double-click, selection change and value change, and they edit or save the affected areas
 * and their Excel dependents.
 */
using ExcelBandage;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using Office = Microsoft.Office.Core;
using Range = Microsoft.Office.Interop.Excel.Range;
using excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
	internal partial class Page : IDisposable
	{
		/// <summary>
		/// Entries from index 2 on are sorted by whether the qualifier is interactive. For an
		/// interactive qualifier they all become its linked-field list. Otherwise an entry with a
		/// comma such as "A1,Yes" becomes position "A1" mapped to value "Yes", and an entry without
		/// a comma joins the linked-field list.
		/// </summary>
		private void ParseQualifierMetaData(string[] propertyValues, string strNumId)
		{
			List<string> arrayVariantValuesForValueFormulas = new List<string>();
			// Takes the text after the first '=' of the second entry, so "Interactive=true" gives
			// "true". With fewer than two entries, or no '=', GetValue throws.
			var interactiveString = propertyValues.GetValue(1).ToString().Split(new char[] { '=' }).GetValue(1).ToString();

			// The comparison ignores case, so "TRUE" and "True" also count as interactive.
			if (string.Compare(interactiveString, "true",true) == 0)
			{
				m_ButtonQualifiers.Add(strNumId);

				for (int nIndex = 2; nIndex < propertyValues.GetLength(0); nIndex++)
				{
					arrayVariantValuesForValueFormulas.Add(propertyValues.GetValue(nIndex).ToString());
				}

			}
			else
			{
				Dictionary<string, string> Positionvalue = new Dictionary<string, string>();

				for (int nIndex = 2; nIndex < propertyValues.GetLength(0); nIndex++)
				{
					string str = propertyValues.GetValue(nIndex).ToString();
					if (str.Contains(","))
					{
						// Only the first two comma-separated parts are used; a third part is
						// ignored.
						string[] strarray =  str.Split(new char[] { ',' });

						// If a position repeats, the first value read for it is kept.
						if (!Positionvalue.ContainsKey(strarray.GetValue(0).ToString()))
						{
							Positionvalue.Add(strarray.GetValue(0).ToString(), strarray.GetValue(1).ToString());

						}

						continue;
					}
					arrayVariantValuesForValueFormulas.Add(str);
				}
				// The first call for an id registers its map; later calls with the same id leave
				// it unchanged.
				if (!m_StrikeQualifierIDAndValuePair.ContainsKey(strNumId))
				{
					m_StrikeQualifierIDAndValuePair.Add(strNumId, Positionvalue);
				}
			}

			// As with the position map, only the first linked-field list per id is stored.
			if (!m_QualifierIDAndLinkedFieldPair.ContainsKey(strNumId))
			{
				m_QualifierIDAndLinkedFieldPair.Add(strNumId, arrayVariantValuesForValueFormulas);
			}
		}

		/// <summary>
		/// Each m_BitMapProps entry holds an A1 address at position 0 and a picture resource
		/// location at position 1. Each address gets a BitmapArea scaled by m_dColumnRatio.
		/// </summary>
		private void InitializeBitMaps()
		{
            foreach (string[] aLayoutColumn in m_BitMapProps)
            {
                string A1Address = aLayoutColumn.GetValue(0).ToString();
                string PictureResourceLocation = aLayoutColumn.GetValue(1).ToString();

                Range r = m_worksheet.Range[A1Address];
                if (r != null)
                {
                    // determine if the object was a merged range, if so, do the following
                    if (r.MergeCells)
                    {
                        // Widening to the merge area lets the bitmap cover the whole merged block,
                        // not just its top-left cell.
                        r = r.MergeArea;
                    }

                    BitmapArea ba = new BitmapArea(r);

                    ba.Init(m_dColumnRatio, PictureResourceLocation);
                }
            }
        }

		/// <summary>
		/// PostRequest fills the response builder, and its text is returned. With a compared
		/// document id set, a compare request is formatted from datasheet id, status, page id and
		/// the compared document's id and status. Otherwise the bare page id is posted as an
		/// open-page request.
		/// </summary>
		private string OpenPageFromWorkspaceReponse(string pageID) 
		{
			StringBuilder request = new StringBuilder();
			StringBuilder response = new StringBuilder();
			if (!string.IsNullOrEmpty(this.m_comparedDocID))
			{
				request.AppendFormat(CommonUtil.COMPAREPAGE_REQUEST, new object[]
				{
					this.m_datasheetID,
					((int)this.m_status + 1).ToString(),
					pageID,
					this.m_comparedDocID,
					this.m_comparedDocStatus
				});
				RequestDelegate.GetInstance().PostRequest(CommonUtil.TELVOVIA_MAIN, CommonUtil.COMPAREPAGE_REQUEST_METHOD, request.ToString(), response, true);
			}
			else
			{
				RequestDelegate.GetInstance().PostRequest(CommonUtil.TELVOVIA_MAIN, CommonUtil.OPENPAGE_REQUEST_METHOD, pageID, response, true);
			}
			return response.ToString();
		}

        /// <summary>
        /// Splits this page's nodes into RemoveRow runs and show-field nodes; nodes for other pages
        /// are skipped. deleteRowSegments maps a run's start index to its length. Trace: RemoveRow
        /// 3, RemoveRow 4, then a field at 5. This records 3 with count 1, grows the run to 2, then
        /// the field sees key 5-2=3 and stores 3 with count 2.
        /// </summary>
        private void PreparsePageUpdate(List<XPathNavigator> nodelist, out Hashtable deleteRowSegments, out int lastCLShowFieldIndex, out ArrayList ShowFieldNodes)
        {
            deleteRowSegments = new Hashtable();
            // int.MaxValue marks that neither a show-field node nor a trailing delete run has been
            // seen.
            lastCLShowFieldIndex = int.MaxValue;
            ShowFieldNodes = new ArrayList();
            if (nodelist == null)
            {
                return;
            }
            int index = 0;
            int nDeleteRows = 0;
            int nodesOfPage = 0;
            List<int> list = new List<int>();
            foreach (XPathNavigator xpathNavigator in nodelist)
            {
                string pageId = xpathNavigator.GetAttribute(CommonUtil.PAGEID, CommonUtil.NOTHING);
                if (pageId.Equals(this.m_ID))
                {
                    string indexText = xpathNavigator.GetAttribute(CommonUtil.INDEX, CommonUtil.NOTHING);
                    nodesOfPage++;
                    if (indexText != null && indexText.Length > 0 && int.TryParse(indexText, out index))
                    {
                        if (xpathNavigator.Name.Equals("RemoveRow"))
                        {
                            // The list of seen indexes stops a repeated RemoveRow index from
                            // lengthening the run twice.
                            if (!list.Contains(index))
                            {
                                nDeleteRows++;
                                list.Add(index);
                            }
                            // Only the first row of a run creates a segment key; later rows only
                            // raise nDeleteRows.
                            if (!deleteRowSegments.ContainsKey(index) && nDeleteRows == 1)
                            {
                                deleteRowSegments.Add(index, nDeleteRows);
                            }
                            // True only on the last node, and only when every node in the list
                            // belongs to this page, since nodesOfPage counts this page's nodes
                            // alone. A trailing run of 3 and 4 gives key 4+1-2=3.
                            if (nodesOfPage == nodelist.Count)
                            {
                                var key = index + 1 - nDeleteRows;
                                deleteRowSegments[key] = nDeleteRows;
                                if (lastCLShowFieldIndex == int.MaxValue)
                                {
                                    lastCLShowFieldIndex = 0;
                                }
                                nDeleteRows = 0;
                            }
                        }
                        else
                        {
                            // A show-field node closes the open run by finding its start at index
                            // minus the run length and storing the final count.
                            if (nDeleteRows >= 1 && deleteRowSegments.ContainsKey(index - nDeleteRows))
                            {
                                var key = index - nDeleteRows;
                                deleteRowSegments[key] = nDeleteRows;
                                nDeleteRows = 0;
                            }
                            ShowFieldNodes.Add(xpathNavigator);
                            lastCLShowFieldIndex = index;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// With bRemoveLine it deletes nNum repeat instances starting at nIndex and moves later
		/// instances back. Otherwise it appends nNum cloned instances after the last one and
		/// refreshes ranges after nIndex. One repeat block spans Bottom-Top+1 rows when repeating
		/// down, or Right-Left+1 columns when repeating across.
		/// </summary>
		private void ResetValueList(int nIndex, int nNum, bool bRemoveLine)
		{
			if (bRemoveLine)
			{
				if (nIndex >= this.m_iRepeatCount)
				{
					return;
				}
				// Clamps the removal to the existing instances: with a count of 5, index 4 and
				// nNum 3, only 1 is removed.
				if (nIndex + nNum > this.m_iRepeatCount)
				{
					nNum = this.m_iRepeatCount - nIndex;
				}
				for (int i = nIndex; i < nIndex + nNum; i++)
				{
					this.m_valueAreas.RemoveByRepeatIndex(i);
				}
				for (int j = nIndex + nNum; j <= this.m_iRepeatCount; j++)
				{
					Dictionary<IArea, IArea> areasByRepeatIndex = this.m_valueAreas.GetByRepeatIndex(j);
					// Keys are copied to a list before the instance is removed and re-added under
					// its new index and range.
					ArrayList arrayList = new ArrayList();
					foreach (KeyValuePair<IArea, IArea> item in areasByRepeatIndex)
					{
                        arrayList.Add(item.Key);
                    }
					this.m_valueAreas.RemoveByRepeatIndex(j);
					for (int k = 0; k < arrayList.Count; k++)
					{
						IArea area = (IArea)arrayList[k];
						if (area != null)
						{
							area.REPEATINDEX -= nNum;
							Range range = null;
							if (this.m_repeatType == RepeatDirectionValues.Down)
							{
								// Moves the area back by nNum blocks: with Top 5, Bottom 7 and
								// nNum 2, row 20 becomes row 14.
								range = (excel.Range)this.m_worksheet.Cells[area.ROW - nNum * (this.m_Bottom - this.m_Top + 1), area.COLUMN];
							}
							else if (this.m_repeatType == RepeatDirectionValues.Across)
							{
								range = (excel.Range)this.m_worksheet.Cells[area.ROW, area.COLUMN - nNum * (this.m_Right - this.m_Left + 1)];
							}
							if (range != null)
							{
								if (range.MergeCells)
								{
									range = range.MergeArea;
								}
								area.RANGE = range;
								this.m_valueAreas.Add(area);
							}
						}
					}
				}
				return;
			}
			if (nIndex > this.m_iRepeatCount)
			{
				return;
			}
			// Clone l is placed l blocks past the last instance, using each repeat field's areas
			// at index m_iRepeatCount as templates.
			for (int l = 1; l <= nNum; l++)
			{
				foreach (KeyValuePair<string, IArea> item in this.m_RepeatAreaFieldIdToAreaMapping)
				{
					Dictionary<IArea, IArea> areasByIdAndRepeatIndex = this.m_valueAreas.GetAreasByIdAndRepeatIndex(item.Value.ID, this.m_iRepeatCount);
					if (areasByIdAndRepeatIndex != null)
					{
						foreach (KeyValuePair<IArea, IArea> areaPair in areasByIdAndRepeatIndex)
						{
							IArea lastArea = areaPair.Key;
							if (lastArea != null)
							{
								Range range = null;
								if (this.m_repeatType == RepeatDirectionValues.Down)
								{
									range = (excel.Range)this.m_worksheet.Cells[lastArea.ROW + l * (this.m_Bottom - this.m_Top + 1), lastArea.COLUMN];
								}
								else if (this.m_repeatType == RepeatDirectionValues.Across)
								{
									range = (excel.Range)this.m_worksheet.Cells[lastArea.ROW, lastArea.COLUMN + l * (this.m_Right - this.m_Left + 1)];
								}
								if (range != null)
								{
									if (range.MergeCells)
									{
										range = range.MergeArea;
									}
									IArea newArea = (IArea)lastArea.Clone();
									newArea.REPEATINDEX = this.m_iRepeatCount + l;
									newArea.RANGE = range;
									// The clone's value is cleared, then RANGE is set again after
									// the clear.
									newArea.SetReferenceValueToNull(-1, false);
									newArea.RANGE = range;
									StringValueArea stringValueArea = newArea as StringValueArea;
									// Enumeration clones are registered once, so enumeration
									// handling also covers the new instances.
									if (stringValueArea != null && stringValueArea.ISENUMERATION && !this.m_Enumerations.Contains(stringValueArea))
									{
										this.m_Enumerations.Add(stringValueArea);
									}
									m_valueAreas.Add(newArea);
								}
							}
						}
					}
				}
			}
			// Re-reads each later instance's cell from its own ROW and COLUMN so RANGE points at
			// the current cell, widened to a merge area when merged.
			for (int m = nIndex + 1; m <= this.m_iRepeatCount; m++)
			{
				Dictionary<IArea, IArea> byRepeatIndex = this.m_valueAreas.GetByRepeatIndex(m);
				foreach (KeyValuePair<IArea, IArea> areaPair in byRepeatIndex)
				{
                    Range range = null;
                    range = (excel.Range)this.m_worksheet.Cells[areaPair.Key.ROW, areaPair.Key.COLUMN];
					if (range != null)
					{
						if (range.MergeCells)
						{
							range = range.MergeArea;
						}
						areaPair.Key.RANGE = range;
					}
				}
			}
		}

        /// <summary>
        /// Does nothing outside interactive mode; entries that are not SketchArea are skipped by
        /// the null-conditional call.
        /// </summary>
        public void SaveChangesOfOLEObjectToWorkspace(bool UserOverride)
        {
            if (!InteractiveMode)
            {
                return;
            }

            for (int index = 0; index < m_sketchAreas.Count; index++)
            {
                var sArea = m_sketchAreas[index] as SketchArea;
                sArea?.PerformSave(UserOverride);
            }
        }

		/// <summary>
		/// Setting Cancel to true stops Excel's own in-cell editing. This happens for unscoped or
		/// read-only pages, when the area's PerformEdit asks for it, and after a sketch object is
		/// inserted.
		/// </summary>
		public void BeforeDoubleClickEventHandler(excel.Range Target, ref bool Cancel)
		{
			if (!this.SCOPED || this.READONLY)
			{
				Cancel = true;
				return;
			}
			// Areas are looked up by their local R1C1 address.
			string address = Target.get_AddressLocal(Missing.Value, Missing.Value, excel.XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);
			IArea area = this.m_valueAreas.GetByAddress(address);
			if (area != null)
			{
				Cancel = area.PerformEdit();
				if (!Cancel)
				{
					SketchArea sketchArea = area as SketchArea;
					if (sketchArea != null)
					{
						sketchArea.InsertObject();
						Cancel = true;
					}
				}
			}
		}

		/// <summary>
		/// Any exception is reported rather than thrown, and the finally block turns screen
		/// updating back on even after an error or the early return below.
		/// </summary>
		public void SelectionChangeEventHandler(excel.Range Target)
		{
			try
			{
				if (!this.EventsAreDisabled)
				{
					Connect.RibbonMgr.Ribbon.InvalidateControl("FieldProperties");
					this.DATASHEET.DATASHEETDIRECTOR.ProcessUnhandledMessage();
					DatasheetFacade.GetInstance().SetScreenUpdating(false);
					string address = Target.get_Address(Missing.Value, Missing.Value, excel.XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);
					double zoom = Target.Application.ActiveWindow.Zoom;
					// The watermark background is reset only when zoom differs from the value
					// stored on the last selection change.
					if (zoom != this.m_zoomValue)
					{
						Watermark.SetBackground(this);
					}
					this.m_zoomValue = zoom;
					ArrayList selectedFields = this.GetSelectedFields();
					// The previous selection is always unselected and restyled first; the new
					// fields are then selected. A single sketch field returns here, which skips
					// the edit, qualifier and annotation passes below.
					if (selectedFields.Count == 1)
					{
						for (int i = 0; i < this.m_selectedFields.Count; i++)
						{
							IArea area = (IArea)this.m_selectedFields[i];
							area.ActionUnSelect();
							area.UpdateFieldStyle(false, false, false);
						}
						IArea selectedArea = (IArea)selectedFields[0];
						selectedArea.ActionSelect();
						selectedArea.UpdateFieldStyle(true, false, false);
						this.m_selectedFields = selectedFields;
						if (this.m_status == DatasheetStatus.CURRENT)
						{
							SetOtherMenuItemStatus(true);
						}
						if (selectedArea is SketchArea)
						{
							return;
						}
					}
					else if (selectedFields.Count == 0)
					{
						for (int j = 0; j < this.m_selectedFields.Count; j++)
						{
							IArea area = (IArea)this.m_selectedFields[j];
							area.ActionUnSelect();
							area.UpdateFieldStyle(false, false, false);
						}
						this.m_selectedFields.Clear();
						if (this.m_status == DatasheetStatus.CURRENT)
						{
							SetOtherMenuItemStatus(false);
						}
					}
					else
					{
						for (int k = 0; k < this.m_selectedFields.Count; k++)
						{
							IArea area = (IArea)this.m_selectedFields[k];
							area.ActionUnSelect();
							area.UpdateFieldStyle(false, false, false);
						}
						for (int l = 0; l < selectedFields.Count; l++)
						{
							IArea area = (IArea)selectedFields[l];
							// Only in the multi-field case are areas forced read-only, when the
							// datasheet is not CURRENT or the page is read-only.
							if (this.m_status != DatasheetStatus.CURRENT || this.m_bReadOnly)
							{
								area.READONLY = true;
							}
							area.ActionSelect();
							area.UpdateFieldStyle(true, false, false);
						}
						this.m_selectedFields = selectedFields;
						if (this.m_status == DatasheetStatus.CURRENT)
						{
							SetOtherMenuItemStatus(true);
						}
					}
					// Unit, enumeration string, real and integer areas start their editing as soon
					// as they are selected.
					for (int m = 0; m < this.m_selectedFields.Count; m++)
					{
						IArea area = (IArea)this.m_selectedFields[m];
						if (area is UnitArea)
						{
							area.PerformEdit();
						}
						if (area is StringValueArea)
						{
							StringValueArea stringValueArea = (StringValueArea)area;
							if (stringValueArea.ISENUMERATION)
							{
								stringValueArea.PerformEdit();
							}
						}
						if (area is RealValueArea)
						{
							RealValueArea realValueArea = (RealValueArea)area;
							realValueArea.PerformEdit();
						}
						if (area is IntegerValueArea)
						{
							IntegerValueArea integerValueArea = (IntegerValueArea)area;
							integerValueArea.PerformEdit();
						}
					}
					using (Dictionary<string, QualifierArea>.KeyCollection.Enumerator enumerator = this.m_QualifierAreas.Keys.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string qualifierId = enumerator.Current;

                            if (!m_ButtonQualifiers.Contains(qualifierId))
                            {
                                // TryGetValue overwrites this placeholder dictionary with the
                                // stored one, or with null on a miss.
                                Dictionary<string, string> SelectedPos = new Dictionary<string, string>();
                                if (this.m_StrikeQualifierIDAndPositionPair.TryGetValue(qualifierId, out SelectedPos))
                                {
                                    // The A1 local address of the selection is matched exactly
                                    // against position keys, so a multi-cell selection such as
                                    // "A1:B2" matches only a key written that way.
                                    string strAddress = Target.get_AddressLocal(Missing.Value,
                                        Missing.Value,
                                        excel.XlReferenceStyle.xlA1,
                                        Missing.Value,
                                        Missing.Value);
                                    if (SelectedPos.ContainsKey(strAddress))
                                    {
                                        this.m_QualifierAreas[qualifierId].PerformSave(SelectedPos[strAddress]);
                                    }
                                }
                            }

						}
					}
					for (int n = 0; n < this.m_annotations.Count; n++)
					{
						AnnotationArea annotationArea = this.m_annotations[n] as AnnotationArea;
						// Only annotations reporting a change are saved, tagged with the numeric
						// status, datasheet id and page id.
						if (annotationArea != null && annotationArea.UpdateChanged())
						{
							annotationArea.PerformSave(((int)this.m_status).ToString(), this.m_datasheetID, this.m_ID);
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionMessage.getInstance().ShowMsg("SelectionChangeEventHandler", e, this.m_datasheet.DATASHEETDIRECTOR.getHWND());
			}
			finally
			{
				DatasheetFacade.GetInstance().SetScreenUpdating(true);
			}
		}

		/// <summary>
		/// Saves each changed non-sketch area, then saves every distinct area whose cell is an
		/// Excel dependent of that area's range. Each failed save is reported separately, and the
		/// loop goes on.
		/// </summary>
		public void ValueChangeHandler(excel.Range Target)
		{
			if (this.EventsAreDisabled)
			{
				return;
			}
			bool bCtrlClicked = false;
			ArrayList selectedFields = this.GetSelectedFields(ref bCtrlClicked, Target);
			for (int i = 0; i < selectedFields.Count; i++)
			{
				IArea area = (IArea)selectedFields[i];
				if (area != null)
				{
					excel.Range range = null;
					try
					{
						// If RANGE throws, range stays null; the dependents lookup then throws and
						// is caught, so no dependents are processed.
						range = area.RANGE;
					}
					catch (Exception ex)
					{
					}
					try
					{
						if (!(area is SketchArea))
						{
							area.PerformSave();
						}
					}
					catch (Exception e)
					{
						ExceptionMessage.getInstance().ShowMsg("Failed to update field " + Target.Name + " Error: ", e, this.m_datasheet.DATASHEETDIRECTOR.getHWND());
					}
					int dependentCount = 0;

					List<IArea> list = new List<IArea>();
					// Excel raises an error when a range has no dependents; this catch treats that
					// as an empty dependent set.
					try
					{
						if (range.Dependents != null)
						{
							dependentCount = range.Dependents.Count;
							if (dependentCount > 0)
							{
								foreach (excel.Range dependentCell in range.Dependents)
								{
									
									IArea dependentArea = this.m_valueAreas.Get(dependentCell.Row, dependentCell.Column);
                                    // Each dependent cell's COM object is released right after
                                    // mapping it to an area by row and column.
                                    ExcelBandageBase.Release(dependentCell, false);
									// The list stops an area that covers several dependent cells
									// from being saved more than once.
									if (dependentArea != null && !list.Contains(dependentArea))
									{
										list.Add(dependentArea);
									}
								}
							}
						}
					}
					catch (Exception ex2)
					{
					}
					foreach (IArea dependentArea in list)
					{
						if (dependentArea != null)
						{
							try
							{
								dependentArea.PerformSave();
							}
							catch (Exception e2)
							{
								ExceptionMessage.getInstance().ShowMsg("Failed to update field " + dependentArea.ADDRESS + " Error: ", e2, this.m_datasheet.DATASHEETDIRECTOR.getHWND());
							}
						}
					}
					list.Clear();
				}
			}
		}

		/// <summary>
		/// Builds a binary string of "1" followed by ProcessorCount-1 zeros and parses it as base
		/// 2, giving 2 to the power ProcessorCount-1. With 4 processors this is "1000", or 8, so
		/// only the highest processor's bit is set. With one processor the result stays 1, and
		/// above 64 processors Convert.ToInt64 throws OverflowException.
		/// </summary>
		public long SelectCores()
		{
			long result = 1L;
			int processorCount = Environment.ProcessorCount;
			if (processorCount > 1)
			{
				string str = "1" + new string('0', processorCount - 1);
				result = Convert.ToInt64(str, 2);
			}
			return result;
		}
	}
}
