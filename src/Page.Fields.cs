/*
 * Handles the field-level work of a worksheet page: annotations, the current and selected fields,
 * style refreshes, check box and radio group saves, and copy and paste of field values. Cells are
 * turned into fields through m_valueAreas, which maps a row and column to an IArea, and Excel's
 * ActiveCell or Selection says which cells the user means. Methods that change the sheet run
 * inside the scope returned by UnprotectPage. m_selectedFields feeds the format dialog and the
 * style refresh, and SelectAllField fills it. Paste turns off value-change events and EnableEvents
 * for its whole run, then takes either the internal copied-page path or the clipboard-text path.
 */
#define TRACE

using System;

using System.Collections.Generic;

using System.Text;

using System.Collections;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Forms;
using System.Drawing;

using System.Diagnostics;
using Microsoft.Office.Interop.Excel;
using ExcelBandage;

using System.Reflection;
using System.Drawing.Imaging;


namespace LorriNor
{
    internal partial class Page : IDisposable
    {
        /// <summary>
        /// Looks for an existing annotation with the node's field ID and refreshes it in place.
        /// Otherwise it builds a new AnnotationArea, which is kept only if its Init succeeds.
        /// </summary>
        public void ShowAnnotation(XPathNavigator node)
        {
            using (UnprotectPage())
            {


                // The field ID comes from the node's FIELDID attribute and is matched against each
                // AnnotationArea.FIELDID below.
                string fieldID = "";
                fieldID = m_xmlHelper.GetAttrValueFromNode(node, CommonUtil.FIELDID);

                bool bToDelete = false;
                bool bDrawn = false;
                //test if the annotation already has been drew
                for (int i = 0; i < m_annotations.Count; i++)
                {
                    AnnotationArea ann = (AnnotationArea)m_annotations[i];

                    // An entry with a null FIELDID takes the else branch. Only the first such
                    // entry met before a match is removed, because bToDelete blocks any further
                    // removals.
                    if (ann.FIELDID != null)
                    {
                        // The break after a match ends the scan, so null-ID entries that sit after
                        // the matching annotation are left in the list.
                        if (ann.FIELDID.Equals(fieldID.ToString()))
                        {
                            //the annotation already exist
                            //update the content only
                            ann.Update(node);
                            bDrawn = true;
                            break;
                        }
                    }
                    else if (!bToDelete)
                    {
                        // Decrementing i makes the loop look at the entry that moved into slot i
                        // after RemoveAt. Without it, that entry would be skipped.
                        m_annotations.RemoveAt(i);
                        i--;
                        bToDelete = true;

                    }

                }

                //we don't have the annotation,draw it

                if (!bDrawn)
                {
                    bool bMarkup = false;
                    string strMarkup = "";

                    // The annotation counts as markup only when the MARKUP attribute equals
                    // CommonUtil.ONE. Any other value, including an empty one, gives a plain
                    // annotation.
                    strMarkup = m_xmlHelper.GetAttrValueFromNode(node, CommonUtil.MARKUP);

                    if (strMarkup.Equals(CommonUtil.ONE))
                        bMarkup = true;

                    // Plain annotations are editable only on a CURRENT datasheet. Markup
                    // annotations are locked only on an ISSUED one. So a markup note on a CURRENT
                    // sheet is editable, while a plain note on an ISSUED sheet is locked.
                    bool bLocked = (m_datasheet.STATUS != DatasheetStatus.CURRENT && !bMarkup) ||
                        (m_datasheet.STATUS == DatasheetStatus.ISSUED && bMarkup);

                    AnnotationArea ann = new AnnotationArea(bMarkup, bLocked, m_dRatio, this);

                    // When Init fails the new annotation is dropped, and no list entry points to
                    // an uninitialised area.
                    if (ann.Init(m_worksheet, node))
                    {

                        m_annotations.Add(ann);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the EventsAreDisabled flag. PasteValue calls this before pasting and
        /// EnableEvents in its finally block.
        /// </summary>
        public void DisableEvents()
        {
            this.EventsAreDisabled = true;

        }

        public void EnableEvents()
        {
            this.EventsAreDisabled = false;

        }
        /// <summary>
        /// Creates a new annotation at Excel's active cell, always unlocked, and adds it to
        /// m_annotations. The result of Init is not checked here. The catch passes any exception on
        /// unchanged.
        /// </summary>
        public void CreateAnnotation(bool bmarkup)
        {
            using (UnprotectPage())
            {

                try
                {
                    AnnotationArea ann = new AnnotationArea(bmarkup, false, m_dRatio, this);
                    ann.Init(m_worksheet.Application.ActiveCell);

                    m_annotations.Add(ann);

                }
                catch (Exception)
                {

                    throw;
                }
            }

        }

        //get selected field id, as area may return null, so can only get field ID in order to send
        //to datasheet for syntax highlight
        public bool GetCurrentFieldID(StringBuilder fieldID, ref int intIndex)
        {

            // A merged cell is replaced by its merge area, whose Row and Column are those of the
            // top-left cell. So a click anywhere in a merged block looks up the same field.
            Range currentCell = this.m_worksheet.Application.ActiveCell;
            if (currentCell.MergeCells)
            {
                currentCell = currentCell.MergeArea;
            }
            IArea area = this.m_valueAreas.Get(currentCell.Row, currentCell.Column);
            if (area == null)
            {

                // When the cell is not a field, fieldID is left untouched and false is returned.
                return false;
            }
            fieldID.Append(area.ID);

            //输入行and列分页形式不保存INDEX值.
            if (this.RepeatDirection >= 0)
            {
                // intIndex is written only when RepeatDirection is zero or more. Otherwise the
                // caller's value stays as it was.
                intIndex = area.REPEATINDEX;
            }
            // Releases the COM reference to the cell or merge area before returning.
            ExcelBandageBase.Release(currentCell, false);
            return true;



        }

        /// <summary>
        /// Uses the same active-cell lookup as GetCurrentFieldID. When no field is found, it falls
        /// back to the first entry of m_ContListFields, but only if that list holds more than one
        /// entry. Otherwise it returns null.
        /// </summary>
        public IArea GetCurrentField()
        {

            Range currentCell = this.m_worksheet.Application.ActiveCell;
            if (currentCell.MergeCells)
            {
                currentCell = currentCell.MergeArea;
            }
            IArea area = this.m_valueAreas.Get(currentCell.Row, currentCell.Column);

            if (area == null)
            {
                if (m_ContListFields != null && m_ContListFields.Count > 1)
                {
                    area = m_ContListFields[0];

                }

            }

            return area;
        }

        public ArrayList GetSelectedFields(ref bool bCtrlClicked)
        {

            // Selection can be something other than a Range. In that case the result is an empty
            // list and bCtrlClicked is left unchanged.
            var selection = this.m_worksheet.Application.Selection;
            //得到选中单元格的区域,可以是单一单元格(ctrl +c),也可以是多个区域(frmCopy)
            Range selectedRange = selection as Range;
            if (selectedRange != null)
            {
                return GetSelectedFields(ref bCtrlClicked, selectedRange);

            }

            return new ArrayList();
        }

        /// <summary>
        /// This overload is for callers that do not need to know whether the selection had several
        /// areas.
        /// </summary>
        public ArrayList GetSelectedFields()
        {
            bool bCtrlClicked = false;
            return GetSelectedFields(ref bCtrlClicked);
        }

        /// <summary>
        /// Walks each area of the selection in Excel's area order. Inside each area it goes row by
        /// row, left to right, and gathers the fields behind the cells with duplicates removed. The
        /// first cell that yields a field fixes where that field sits in the result.
        /// </summary>
        private ArrayList GetSelectedFields(ref bool bCtrlClicked, Range selectedRange)
        {
            //得到所选区域对应的字段
            //对于在selArea里的每一个单元格获取对应的字段

            ArrayList retFields = new ArrayList();

            //得到选中单元格的区域,可以是单一单元格(ctrl +c),也可以是多个区域(frmCopy)
            Areas areas = selectedRange.Areas;

            // The flag is only ever set to true here, never reset, so callers must start it at
            // false.
            if (areas.Count >1)
            {
                bCtrlClicked = true;
            }

            //缺省的情况下,selection是一个Range对象,循环一次即可
            //如果selection是一个Areas,代表有多个区域,我们必须保证顺序
            foreach (Range area in areas)
            {

                //得到区域的开始行和结束行
                string addr = area.get_Address(Missing.Value, Missing.Value,
                    XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);

                // Example: an area starting at row 3 with 2 rows gives endRow 4. If it starts at
                // column 3 with 3 columns, endCol is 5, so cells (3..4, 3..5) are visited.
                int startRow = area.Row;
                int endRow = startRow + area.Rows.Count - 1;


                int startCol = area.Column;
                int endCol = startCol + area.Columns.Count - 1;

                for (int i = startRow; i <= endRow; i++)
                {
                    for (int j = startCol; j <= endCol; j++)
                    {

                        // If the map returns the same field for several cells, such as the cells
                        // of a merged block, Contains keeps only its first occurrence.
                        IArea cell = this.m_valueAreas.Get(i, j);

                        //如果不是字段单元格,过滤掉
                        if (cell != null)
                        {
                            //这里缺省是用IArea比较(用id)

                            //如果双击重复复制是加载了,这里是找得到的
                            //否则找不到,下面添加
                            if (!retFields.Contains(cell))
                                retFields.Add(cell);
                        }
                    }
                }
            }

            return retFields;


        }

        public void SetFieldFormat()
        {

            // The dialog is modal and gets m_selectedFields, so whatever SelectAllField or the
            // selection code last stored there is what it formats.
            FormatFieldDlg formatDlg = new FormatFieldDlg(m_selectedFields);

            formatDlg.ShowDialog();

        }

        /// <summary>
        /// Fills idlist with each selected field's ID mapped to its REPEATINDEX as a string. For a
        /// repeated ID, the first occurrence wins. realArea receives the first RealValueArea found,
        /// but only if it was null on entry.
        /// </summary>
        private void GetSelectedFieldsID(ref Hashtable idlist, ref RealValueArea realArea)
        {

            //一个字段可以选中多个,所以必须过滤掉重复的,保持顺序的
            for (int i = 0; i < m_selectedFields.Count; i++)
            {
                IArea area = (IArea)m_selectedFields[i];
                if (realArea == null && area is RealValueArea)
                {
                    realArea = (RealValueArea)area;
                }
                string fieldId = area.ID;

                string index = area.REPEATINDEX.ToString();
                // Checking ContainsKey first is required, because Hashtable.Add throws on a
                // duplicate key.
                if (idlist.ContainsKey(fieldId).Equals(false))
                {
                    //要把index传下去
                    idlist.Add(fieldId, index);
                }
            }

        }

        /// <summary>
        /// Maps the stored codes "0", "1" and "2" to ALIGNS[0], [1] and [2]. Any other non-empty
        /// code falls back to ALIGNS[0]. An empty string gives CommonUtil.NOTHING. For example, "2"
        /// gives ALIGNS[2] and "9" gives ALIGNS[0].
        /// </summary>
        private string GetAlignmentSetting(string strRes)
        {
            if (strRes.Length > 0)
            {
                StringBuilder retValue = new StringBuilder();

                if (strRes.Equals(CommonUtil.ZERO))
                {
                    retValue.Append(CommonUtil.ALIGNS[0]);
                }
                else if (strRes.Equals(CommonUtil.ONE))
                {
                    retValue.Append(CommonUtil.ALIGNS[1]);
                }
                else if (strRes.Equals(CommonUtil.TWO))
                {
                    retValue.Append(CommonUtil.ALIGNS[2]);
                }
                else
                {
                    retValue.Append(CommonUtil.ALIGNS[0]);
                }

                return retValue.ToString();
            }
            else
            {
                return CommonUtil.NOTHING;
            }
        }

        /// <summary>
        /// Lower-cases the input and checks for Y, then O, then T, and the first one found wins. Y
        /// maps to BOOLFORMATS[1], O to [3] and T to [2]. A string with none of them maps to [0]. A
        /// string containing both Y and T gives BOOLFORMATS[1].
        /// </summary>
        private string GetBoolFormatSetting(string strRes)
        {

            StringBuilder retValue = new StringBuilder();

            if (strRes.ToLower().IndexOf(CommonUtil.Y) >= 0)
            {
                retValue.Append(CommonUtil.BOOLFORMATS[1]);
            }
            else if (strRes.ToLower().IndexOf(CommonUtil.O) >= 0)
            {
                retValue.Append(CommonUtil.BOOLFORMATS[3]);
            }
            else if (strRes.ToLower().IndexOf(CommonUtil.T) >= 0)
            {
                retValue.Append(CommonUtil.BOOLFORMATS[2]);
            }
            else
            {
                retValue.Append(CommonUtil.BOOLFORMATS[0]);
            }
            return retValue.ToString();
        }

        /// <summary>
        /// Builds a real-number format string. It starts with PERCENT, adds ASTERISK when grouping
        /// is on and ADD when a plus sign is wanted, then a body chosen by the dialog's format.
        /// GetRealGroup must set strFormat, because it starts as null and Equals is called on it.
        /// </summary>
        private string GetRealSettingFromDlg(PropertyDlgUniformSelection dlg)
        {
            string strFormat = null;
            string strlength = "";
            string strDigit = "";
            bool bGroup = false;
            bool bPositiveSign = false;

            dlg.GetRealGroup(ref strFormat, ref strDigit, ref strlength, ref bGroup, ref bPositiveSign);

            StringBuilder retValue = new StringBuilder();

            retValue.Append(CommonUtil.PERCENT);
            if (bGroup)
            {
                retValue.Append(CommonUtil.ASTERISK);
            }
            if (bPositiveSign)
            {
                retValue.Append(CommonUtil.ADD);
            }

            if (strFormat.Equals(CommonUtil.REALFORMATS[0]))
            {
                retValue.Append(CommonUtil.G);
            }
            else if (strFormat.Equals(CommonUtil.REALFORMATS[1]))
            {
                // For REALFORMATS[1] with digits "2" and grouping on, the result is PERCENT,
                // ASTERISK, POINT, "2", F.
                retValue.Append(CommonUtil.POINT);
                retValue.Append(strDigit);
                retValue.Append(CommonUtil.F);
            }
            else if (strFormat.Equals(CommonUtil.REALFORMATS[2]))
            {
                // REALFORMATS[2] also appends COMMA and the length value before E, so both the
                // digits and length fields from the dialog are used.
                retValue.Append(CommonUtil.POINT);
                retValue.Append(strDigit);
                retValue.Append(CommonUtil.COMMA);
                retValue.Append(strlength);
                retValue.Append(CommonUtil.E);
            }
            else if (strFormat.Equals(CommonUtil.REALFORMATS[3]))
            {
                retValue.Append(CommonUtil.POINT);
                retValue.Append(strDigit);
                retValue.Append(CommonUtil.H);
            }
            else
            {
                // An unknown format returns NOTHING and throws away the prefix already built.
                return CommonUtil.NOTHING;
            }

            return retValue.ToString();
        }

        /// <summary>
        /// The reverse of GetBoolFormatSetting: BOOLFORMATS[1] gives PERCENT plus Y, [2] gives T,
        /// and [3] gives O.
        /// </summary>
        private string GetBoolSettingFromDlg(PropertyDlgUniformSelection dlg)
        {

            StringBuilder retValue = new StringBuilder(CommonUtil.PERCENT);
            string strFormat = null;
            dlg.GetFormat(ref strFormat);

            if (strFormat.ToString().Equals(CommonUtil.BOOLFORMATS[1]))
                                {
                retValue.Append(CommonUtil.Y);
            }
            else if (strFormat.ToString().Equals(CommonUtil.BOOLFORMATS[2]))
                                {
                retValue.Append(CommonUtil.T);
            }
            else if (strFormat.ToString().Equals(CommonUtil.BOOLFORMATS[3]))
                                {
                retValue.Append(CommonUtil.O);
            }
            else
            {
                // Any other format replaces the builder, so the result is an empty string without
                // even the PERCENT prefix.
                retValue = new StringBuilder();
            }

            return retValue.ToString();

        }

        /// <summary>
        /// An integer format always ends in D. For example, grouping and sign both on gives
        /// PERCENT, ASTERISK, ADD, D.
        /// </summary>
        private string GetIntegerSettingFromDlg(PropertyDlgUniformSelection dlg)
        {
            bool bGroup = false;
            bool bPositiveSign = false;

            dlg.GetIntGroup(ref bGroup, ref bPositiveSign);

            StringBuilder retValue = new StringBuilder();


            retValue.Append(CommonUtil.PERCENT);
            if (bGroup)
            {
                retValue.Append(CommonUtil.ASTERISK);
            }
            if (bPositiveSign)
            {
                retValue.Append(CommonUtil.ADD);
            }
            retValue.Append(CommonUtil.D);

            return retValue.ToString();

        }

        //更新选中区域的样式

        /// <summary>
        /// 功能:更新界面的风格.根据用户的设置,更新数据界面背景色,字体颜色,填空底纹色,是否显示某些修订标记等
        /// 输入参数:无
        /// 返回参数:无
        /// 输入输出参数:无
        /// </summary>
        public void UpdateStyle()
        {
            using (UnprotectPage())
            {
                try
                {

                    //设置水印
                    Watermark.SetBackground(this);

                    //更新字段
                    m_valueAreas.ApplyToAll(delegate (IArea area)
                    {
                        // The refresh does not touch null entries in the value-area map.
                        if (area != null)
                        {
                            //更新颜色和字体,判断字体是否被改变,是否显示markup,是否改变类型(t,s,区分数字和字符)
                            area.UpdateFieldStyle(false, true, true);
                        }
                    });

                    //如果需要显示下划线
                    if (GlobalConfig.GetInstance().GetShowFieldUnderline())
                    {

                        // Reads the colour table from GlobalConfig for each selected field.
                        // Indexes 0, 3 and 4 are used, so the list must hold at least five
                        // colours.
                        for (int i = 0; i < m_selectedFields.Count; i++)
                        {
                            IArea area = (IArea)m_selectedFields[i];
                            Range dataCell = area.RANGE;
                            ArrayList colors = new ArrayList();
                            GlobalConfig.GetInstance().GetColorsConfig(colors);
                            System.Drawing.Color colorOld = (System.Drawing.Color)colors[3];//获取旧数据颜色
                            System.Drawing.Color colorText = (System.Drawing.Color)colors[0];//获取字体颜色
                            System.Drawing.Color colorNeedValue = (System.Drawing.Color)colors[4];//获取底纹颜色
                            // The bottom border is coloured only when the old-data colour's name
                            // differs from the text colour's name and the cell has a value.
                            // Convert.ToString of an empty cell gives "", so empty cells get no
                            // underline.
                            if ((!colorOld.Name.Equals(colorText.Name))
                                && Convert.ToString(dataCell.Value2).Length != 0//如果单元格不为空
                                )//如果旧数据颜色和填充颜色不一样,就添加下划线
                            {
                                Border underLineBorder = dataCell.Borders[XlBordersIndex.xlEdgeBottom];
                                underLineBorder.Color = ColorTranslator.ToOle(colorOld);
                            }
                            
                            // Every selected field gets a solid pattern in the shading colour,
                            // whether or not it was underlined.
                            Interior interior = dataCell.Interior;
                            interior.Pattern = XlPattern.xlPatternSolid;
                            interior.PatternColor = ColorTranslator.ToOle(colorNeedValue);

                        }
                    }
                    else
                    {
                        for (int i = 0; i < m_selectedFields.Count; i++)
                        {
                            IArea area = (IArea)m_selectedFields[i];
                            Range dataCell = area.RANGE;

                            ArrayList colors = new ArrayList();
                            GlobalConfig.GetInstance().GetColorsConfig(colors);
                            // When underlines are off, only the shading colour, index 4, is read
                            // and applied. Existing borders are not changed here.
                            System.Drawing.Color colorNeedValue = (System.Drawing.Color)colors[4];//获取底纹颜色

                            //底纹颜色

                            Interior interior = dataCell.Interior;
                            interior.Pattern = XlPattern.xlPatternSolid;
                            interior.PatternColor = ColorTranslator.ToOle(colorNeedValue);

                        }
                    }

                    // Annotations are visited twice. The first pass restyles each box, and the
                    // second decides whether markup fields are visible.
                    for (int i = 0; i < m_annotations.Count; i++)
                    {
                        AnnotationArea ann = (AnnotationArea)m_annotations[i];

                        //批注方框
                        ann.UpdateStyle();
                    }


                    //控制需订正字段显示或隐藏
                    for (int i = 0; i < m_annotations.Count; i++)
                    {
                        AnnotationArea ann = (AnnotationArea)m_annotations[i];
                        // A markup annotation is hidden when the field-markups setting is off.
                        // Every other annotation is shown and its text box style is set again.
                        if (ann.MARKUPFIELD && !GlobalConfig.GetInstance().GetFieldMarkups())
                        {
                            ann.ShowHideMarkupField(false);
                        }
                        else
                        {
                            ann.ShowHideMarkupField(true);
                            ann.InitTextBoxStyle();
                        }
                    }
                    //更新單選組區域UI
                    foreach (KeyValuePair<string, RadioGroupArea> rgArea in m_RGAreas)
                    {
                        // Radio groups and check boxes then refresh their modifiable colour.
                        rgArea.Value.UpdateModifiableColor();
                    }

                    //更新單選區域UI
                    foreach (KeyValuePair<string, CheckboxShape> rgArea in m_CBAreas)
                    {
                        rgArea.Value.UpdateModifiableColor();
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        //按下ctr+A键,选择全部字段
        public void SelectAllField()
        {
            try
            {
                // Screen updating, events, animations and automatic calculation are turned off so
                // that selecting every field does not trigger handlers or redraws for each one.
                DatasheetFacade.GetInstance().SetScreenUpdating(false);

                this.m_worksheet.Application.EnableEvents = false;
                this.m_worksheet.Application.EnableAnimations = false;
                this.m_worksheet.Application.Calculation = XlCalculation.xlCalculationManual;

                m_valueAreas.ApplyToAll(delegate (IArea area)
                {


                    // Each Select replaces Excel's selection, so at the end Excel shows only the
                    // last field's range. The full set is kept in m_selectedFields instead.
                    area.RANGE.Select();

                    area.ActionSelect();

                });

                // m_selectedFields is cleared and refilled from the whole value-area map,
                // replacing any earlier selection.
                m_selectedFields.Clear();
                m_selectedFields.AddRange(m_valueAreas.getArrayList());


                return;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {

                //breset excel envirment
                this.m_worksheet.Application.EnableEvents = true;
                DatasheetFacade.GetInstance().SetScreenUpdating(true);
            }
        }

        /// <summary>
        /// Saves a radio group's value only on a CURRENT datasheet. An unknown group ID is ignored.
        /// A failed save is reported through a message box tied to the director's window handle.
        /// </summary>
        public void UpdateRadioGroup(string strGroupID, string strGroupValue)
        {
            RadioGroupArea areaTemp = null;

            try
            {
                if (m_datasheet.STATUS == DatasheetStatus.CURRENT)
                {
                    m_RGAreas.TryGetValue(strGroupID, out areaTemp);
                    if (areaTemp != null)
                    {
                        areaTemp.PerformSave(strGroupValue);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionMessage.getInstance().ShowMsg("Update radio group failed", e, m_datasheet.DATASHEETDIRECTOR.getHWND());
            }

        }

        /// <summary>
        /// Same rules as UpdateRadioGroup, but for qualifier radio groups kept in m_QualifierAreas.
        /// </summary>
        public void UpdateQualifierRadioGroup(string strGroupID, string strGroupValue)
        {
            QualifierArea areaTemp = null;

            try
            {
                if (m_datasheet.STATUS == DatasheetStatus.CURRENT)
                {
                    if (m_QualifierAreas.TryGetValue(strGroupID, out areaTemp))
                    {
                        areaTemp.PerformSave(strGroupValue);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionMessage.getInstance().ShowMsg("Update qualifier failed", e, m_datasheet.DATASHEETDIRECTOR.getHWND());
            }
        }

        /// <summary>
        /// Saves a check box only on a CURRENT datasheet. The first five characters of the ID are
        /// removed before the lookup, so an eight-character ID looks up its last three characters.
        /// IDs of five characters or fewer are ignored. Any exception is swallowed silently.
        /// </summary>
        public void UpdateCheckBox(string strFieldID, string strCheckValue)
        {
            CheckboxShape areaTemp = null;

            //前5位是field前缀
            try
            {
                if ((m_datasheet.STATUS == DatasheetStatus.CURRENT)
                        && strFieldID.Length > 5)
                {
                    //找得到再Update.
                    m_CBAreas.TryGetValue(strFieldID.Substring(5), out areaTemp);
                    if (areaTemp != null)
                    {
                        areaTemp.PerformSave(strCheckValue);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public void UpdateRadioLinkField(string fieldID, bool bShowValue)
        {
            // GetById can return several areas for one ID. Each key that is a ValueArea is shown
            // or hidden, and its linked-value flag is set to match.
            Dictionary<IArea, IArea> matchedAreas = m_valueAreas.GetById(fieldID);

            foreach (KeyValuePair<IArea, IArea> pair in matchedAreas)
            {
                ValueArea area = pair.Key as ValueArea;

                if (area != null)
                {
                    area.HideArea(bShowValue, true);
                    area.SETLINKEDVALUEFLAG = bShowValue;

                }
            }


        }

        public void SetCompareInfo(string comparedDocID, string comparedDocStatus)
        {

            // Stores the compared document's ID and status in the page's fields.
            m_comparedDocID = comparedDocID;
            m_comparedDocStatus = comparedDocStatus;

        }

        /// <summary>
        /// A null node is ignored. XPathNavigator.GetAttribute returns an empty string when the
        /// attribute is missing, so such a node is matched against annotations whose FIELDID is
        /// empty.
        /// </summary>
        public void DeleteAnnotation(XPathNavigator node)
        {
            if (node == null)
                return;
            string fieldId = node.GetAttribute(CommonUtil.FIELDID, CommonUtil.NOTHING);

            for (int i = 0; i < m_annotations.Count; i++)
            {
                AnnotationArea ann = (AnnotationArea)m_annotations[i];

                if (ann.FIELDID != null)
                {
                    if (ann.FIELDID.Equals(fieldId))
                    {
                        // The annotation's Delete runs before the list entry is removed. The
                        // method returns right after, so only the first match is deleted and the
                        // shifted index never matters.
                        ann.Delete();

                        m_annotations.RemoveAt(i);
                        return;
                    }
                }



            }
        }

        public void CopyValue()
        {
            //FIX BUG 0016728: to support to copy multi-selected areas.
            bool bCtrlClicked = false;

            var selectedArea = this.m_worksheet.Application.Selection as Range;
            if (selectedArea != null)
            {
                try
                {
                         // The clipboard is cleared first, so the Excel copy below replaces any
                         // earlier contents.
                         Clipboard.Clear();

                    this.m_worksheet.Application.Selection.Copy();
                    // The copied selection and its field list are kept on the page for later
                    // pastes.
                    this.m_lastSelectedRangeForCopy = this.m_worksheet.Application.Selection;

                    COPIEDFIELDS = this.GetSelectedFields(ref bCtrlClicked);
                }
                catch (Exception)
                {
                    // Any exception from the copy or the field gathering shows the
                    // multiple-selection warning, and COPIEDFIELDS is not sorted.
                    MessageBox.Show(CommonUtil.ERR_COPY_FAILED_BY_MULTIPLE_SELECTIONS, CommonUtil.PRODUCTNAME,
                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //确保顺序从左上角到右下角
                if (m_repeatType == RepeatDirectionValues.Across)
                {
                    SortRangeFromTopLeftToBottomRight_ColumnFirst sortDelegate = new
                        SortRangeFromTopLeftToBottomRight_ColumnFirst();

                    COPIEDFIELDS.Sort(sortDelegate);
                }
                else
                {
                    SortRangeFromTopLeftToBottomRight_RowFirst sortDelegate = new
                        SortRangeFromTopLeftToBottomRight_RowFirst();

                    COPIEDFIELDS.Sort(sortDelegate);
                }
            }
        }

        public void PasteValue(string ClipboardContents, xldsePasteSource pstSource)
        {
            //blank block
            if (pstSource == xldsePasteSource.xldsePasteSource_No)
            {
                // Returning here happens before events are turned off, so nothing needs to be
                // restored.
                return;
            }

            //-----------------------------------------------------------
            //open/close repeat action evnet,to fix the issue:
            //ticket ID=0002224,set as private field,donnot use public
            //static so that any dataseheet have multi-pages that are not
            //reference to each other
            //-----------------------------------------------------------
            this.UnregisterValueChangeEvent();
            // Events stay off for the whole paste. The finally block turns them back on, even on
            // the early returns inside the try.
            this.DisableEvents();
            this.CopyPasteBaseClass = "";

            using (UnprotectPage())
            {
                try
                {

                    DatasheetFacade.GetInstance().SetScreenUpdating(false);

                    this.m_worksheet.Application.DisplayAlerts = false;


                    bool bMultiSelection = false;

                    ArrayList selectedFields = this.GetSelectedFields(ref bMultiSelection);

                    // With no selected fields and empty clipboard text there is nothing to paste,
                    // and no message is shown.
                    if ((selectedFields.Count == 0) && (ClipboardContents.Length == 0))
                    {
                        return;
                    }

                    // Only a selection with several areas is sorted. A single area is already in
                    // row-by-row order from GetSelectedFields.
                    if (bMultiSelection)
                    {

                        //如果点击了ctrl键,确保顺序从左上角到右下角
                        if (m_repeatType == RepeatDirectionValues.Across)
                        {
                            SortRangeFromTopLeftToBottomRight_ColumnFirst sortDelegate = new
                                SortRangeFromTopLeftToBottomRight_ColumnFirst();

                            selectedFields.Sort(sortDelegate);
                        }
                        else
                        {
                            SortRangeFromTopLeftToBottomRight_RowFirst sortDelegate = new
                                SortRangeFromTopLeftToBottomRight_RowFirst();

                            selectedFields.Sort(sortDelegate);
                        }

                    }

                    Page copiedPage = null;

                    // An internal copy exists when the director holds a copied datasheet whose
                    // copied page has copied fields. That path takes priority over any clipboard
                    // text.
                    if (m_datasheet.DATASHEETDIRECTOR.COPIEDDATASHEET
                            != null)
                    {

                        copiedPage = m_datasheet.DATASHEETDIRECTOR.COPIEDDATASHEET
                                    .COPIEDPAGE;

                    }

                    bool bSucceeded = false;
                    //内部copy和paste操作
                    if (copiedPage != null
                        && copiedPage.HaveCopiedFields)
                    {

                        //进入内部copy操作!!
                        //单独写一个函数
                        bSucceeded = performInternalCopy(pstSource, selectedFields);

                    }
                    else if (ClipboardContents.Length > 0)
                    {
                        // The user chooses how clipboard text is matched to merged cells. Cancel
                        // returns with no paste and no error message.
                        bool bWithMergedCellFormat = true;

                        StringBuilder context = new StringBuilder();

                        context.Append("Does copied range have a merged cell format similar to the selected paste region? ");
                        context.Append(Environment.NewLine).Append(Environment.NewLine);
                        context.Append("  • Choose \"Yes\" if data were copied from an exported datasheet or cells having a similar merged structure");
                        context.Append(Environment.NewLine);
                        context.Append("  • Choose \"No\" if data were copied from a standard spreadsheet or another data source");

                        DialogResult userChoice = MessageBox.Show(context.ToString(), CommonUtil.PRODUCTNAME, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (userChoice == DialogResult.Yes)
                        {
                            bWithMergedCellFormat = true;
                        }
                        else if (userChoice == DialogResult.No)
                        {
                            bWithMergedCellFormat = false;
                        }
                        else if (userChoice == DialogResult.Cancel)
                        {
                            return;
                        }


                        //非内部从excel 过来copy的数据.
                        //进入外部copy操作!!!
                        bSucceeded = ParseClipboard(ClipboardContents, bWithMergedCellFormat, selectedFields);


                    }
                    // bSucceeded also stays false when fields are selected but there is neither an
                    // internal copy nor clipboard text. That case shows the merged-cell error as
                    // well.
                    if (!bSucceeded)
                    {
                        MessageBox.Show(CommonUtil.ERR_NOT_SAME_MERGED_CELL, CommonUtil.PRODUCTNAME,
                                 MessageBoxButtons.OK);
                    }

                }
                catch (Exception e)
                {
                    // The new exception carries the original message and stack trace in its text,
                    // not as an inner exception.
                    throw new Exception("Paste Value failed\n" + e.Message + e.StackTrace);
                }
                finally
                {
                    //for all kind of issues,finall reset the flags about paste actions:
                    this.EnableEvents();
                    // Value-change events are registered again and CopyPasteBaseClass is reset on
                    // every exit, including errors.
                    this.RegisterValueChangeEvent();
                    this.CopyPasteBaseClass = "";

                    DatasheetFacade.GetInstance().SetScreenUpdating(true);
                    this.m_worksheet.Application.DisplayAlerts = true;
                }
            }
        }
        #region change the range to a square

        /// <summary>
        /// Returns the column span of the given areas, from the lowest to the highest COLUMN
        /// inclusive. Columns 3, 7 and 5 give 7 - 3 + 1 = 5. Every element must be an IArea or the
        /// cast throws. An empty sequence keeps the sentinels, and in C#'s default unchecked
        /// arithmetic the result wraps to 2.
        /// </summary>
        private int GetXDimension(IEnumerable data)
        {
            int xLeft = Int32.MaxValue;
            int xRight = Int32.MinValue;
            foreach (object obj in data)
            {
                IArea area = (IArea)obj;

                if (xLeft > area.COLUMN)
                {
                    xLeft = area.COLUMN;
                }

                if (xRight < area.COLUMN)
                {
                    xRight = area.COLUMN;
                }

            }

            return xRight - xLeft + 1;
        }

        /// <summary>
        /// Returns the row span in the same way. Rows 10 and 12 give 12 - 10 + 1 = 3. The same cast
        /// and empty-sequence rules apply as in GetXDimension.
        /// </summary>
        private int GetYDimension(IEnumerable data)
        {
            int yTop = Int32.MaxValue;
            int yBottom = Int32.MinValue;
            foreach (object obj in data)
            {
                IArea area = (IArea)obj;

                if (yTop > area.ROW)
                {
                    yTop = area.ROW;
                }

                if (yBottom < area.ROW)
                {
                    yBottom = area.ROW;
                }

            }

            return yBottom - yTop + 1;
        }
        #endregion

    }
}
