/*
 * Rebuilds the page's cached metadata from the worksheet's custom properties: revisions,
 * unit-of-measure fields, bitmaps, repeating fields, radio options, qualifiers, page numbering,
 * repeat area and range, and template font. Each property value is split on "!!", and the first
 * name substring that matches in the else-if chain picks the collection or field that receives the
 * parts. The collections are cleared first, so a second call does not pile up entries. The scalar
 * repeat and font fields are not reset, so they keep earlier values when no matching property is
 * present.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace LorriNor
{
    internal partial class Page : IDisposable
    {
        /// <summary>
        /// Returns true once every property has been visited. Returns false if any step throws, for
        /// example when a value splits into fewer parts than an index read below.
        /// </summary>
        private bool ParseSheetProperties()
        {
            this.m_PageFields.Clear();
            this.m_RadioProps.Clear();
            this.m_BitMapProps.Clear();
            this.m_UOMFieldIdNumericId.Clear();
            this.m_UOMType.Clear();
            this.m_RevisionProps.Clear();
            this.m_initRepeatFields.Clear();
            // RemoveEmptyEntries drops empty segments, so "a!!!!b" yields ["a","b"] and later
            // parts move to lower indexes.
            string[] separator = { "!!" };
            try
            {
                foreach (Microsoft.Office.Interop.Excel.CustomProperty wsCustomProperty in m_worksheet.CustomProperties)
                {
                    string name = wsCustomProperty.Name;
                    // Matching uses Contains, so branch order decides the winner: a name
                    // containing both "UOM!" and "Map!" only reaches the UOM branch.
                    if (name.Contains("Revision!"))
                    {
                        string[] sArray = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // The second part is the key and the first is the value. Only the first
                        // property seen for a key is stored.
                        if(m_RevisionProps.Contains(sArray.GetValue(1)) == false)
                        {
                            this.m_RevisionProps.Add(sArray.GetValue(1), sArray.GetValue(0));
                        }
                    }
                    else if (name.Contains("UOM!"))
                    {
                        string[] sArray = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // <item>, uom field id, <UOM Type“F1/F2/String">. 
                        string uomNumId = sArray.GetValue(0).ToString();
                        // The expected layout is numeric id, field id, then type, so "7!!F12!!F1"
                        // maps F12 to 7 and F12 to F1.
                        string uomFieldId = sArray.GetValue(1).ToString();
                        string uomType = sArray.GetValue(2).ToString();
                        // Both maps are keyed by field id and keep the first entry. The two checks
                        // are separate, so each map ignores duplicates on its own.
                        if (m_UOMFieldIdNumericId.ContainsKey(uomFieldId) == false)
                        {
                            m_UOMFieldIdNumericId.Add(uomFieldId, uomNumId);
                        }
                        if (this.m_UOMType.ContainsKey(uomFieldId) == false)
                        {
                            this.m_UOMType.Add(uomFieldId, uomType);
                        }
                    }
                    else if (name.Contains("Map!"))
                    {
                        string[] pageBitMaps = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);

                        if(m_BitMapProps.Contains(pageBitMaps) == false)
                        {
                            // The whole split array is stored as one entry, not its individual
                            // parts.
                            this.m_BitMapProps.Add(pageBitMaps);
                        }
                    }
                    else if (name.Contains("CLRepeatingFields!"))
                    {
                        string[] fieldIds = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string fieldId in fieldIds)
                        {
                            // Ids are appended without a duplicate check, so the same id in two
                            // properties appears twice.
                            this.m_initRepeatFields.Add(fieldId);
                        }
                    }
                    else if (name.Contains("Radio!"))
                    {
                        string[] RadioOptions = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // The first part is the radio key. Later properties with the same key are
                        // ignored.
                        if (this.m_RadioProps.ContainsKey(RadioOptions.GetValue(0).ToString()) == false)
                        {
                            // With more than three parts, parts 1 to 3 are rejoined:
                            // "R1!!A!!B!!C!!D" stores "A!!B!!C", and anything past index 3 is not
                            // kept.
                            if (RadioOptions.GetLength(0) > 3)
                            {
                                this.m_RadioProps.Add(RadioOptions.GetValue(0).ToString(), RadioOptions.GetValue(1) + "!!" + RadioOptions.GetValue(2) + "!!" + RadioOptions.GetValue(3).ToString());
                            }
                            else
                            {
                                // With exactly three parts, "R1!!A!!B" stores "A!!B". Fewer than
                                // three parts throws and the method returns false.
                                this.m_RadioProps.Add(RadioOptions.GetValue(0).ToString(), RadioOptions.GetValue(1) + "!!" + RadioOptions.GetValue(2).ToString());
                            }
                        }
                    }
                    else if (name.Contains("Qualifier!"))
                    {
                        string[] pageQualifiers = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        string fieldId = pageQualifiers.GetValue(0).ToString();

                        if (fieldId.Length > 0)
                        {
                            // The whole split array, with the field id still at index 0, is passed
                            // on for qualifier parsing.
                            ParseQualifierMetaData(pageQualifiers, fieldId);
                        }
                    }
                    else if (name.Contains("PageFields"))
                    {
                        string[] pageFields = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // Values with any other part count are ignored, which leaves the
                        // page-number entries absent.
                        if (pageFields.Length == 2)
                        {
                            this.m_PageFields.Add("PageNumber", pageFields.GetValue(0).ToString());
                            this.m_PageFields.Add("NumberofPages", pageFields.GetValue(1).ToString());
                        }
                    }
                    else if (wsCustomProperty.Name.Contains("CLRepeatArea"))        // CLRepeatArea
                    {
                        // The repeat-area value is kept raw, without splitting.
                        this.m_repeatInfo = wsCustomProperty.Value.ToString();
                    }
                    else if (wsCustomProperty.Name.Contains("CLRepeatRange"))
                    {                                                               // CLRepeatRange
                        string[] cLRepeatRange = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        int tmp = -1;
                        // Parts are ordered type, left, right, top, bottom. Any other count leaves
                        // all five fields unchanged.
                        if (cLRepeatRange.Length == 5)
                        {
                            // Each part is parsed on its own. "2!!1!!5!!x!!10" sets type 2, left
                            // 1, right 5 and bottom 10, and leaves top unchanged because "x" fails
                            // TryParse.
                            if ((cLRepeatRange.GetValue(0) != null) && (Int32.TryParse((string)cLRepeatRange.GetValue(0), out tmp)))
                            {
                                this.m_repeatType = tmp;
                            }
                            if ((cLRepeatRange.GetValue(1) != null) && (Int32.TryParse((string)cLRepeatRange.GetValue(1), out tmp)))
                            {
                                this.m_Left = tmp;
                            }
                            if ((cLRepeatRange.GetValue(2) != null) && (Int32.TryParse((string)cLRepeatRange.GetValue(2), out tmp)))
                            {
                                this.m_Right = tmp;
                            }
                            if ((cLRepeatRange.GetValue(3) != null) && (Int32.TryParse((string)cLRepeatRange.GetValue(3), out tmp)))
                            {
                                this.m_Top = tmp;
                            }
                            if ((cLRepeatRange.GetValue(4) != null) && (Int32.TryParse((string)cLRepeatRange.GetValue(4), out tmp)))
                            {
                                this.m_Bottom = tmp;
                            }
                        }
                    }
                    else if (name.Contains("TemplateMaxRowColumn"))
                    {

                    }
                    else if (name.Contains("TemplateUsedMaxRowColumn"))
                    {

                    }
                    else if (name.Contains("TemplateFontInfo"))
                    {
                        string[] cLTemplateFontInfo = wsCustomProperty.Value.ToString().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        // Needs exactly name and size. The parts are stored as the objects
                        // returned by GetValue, without numeric conversion.
                        if(cLTemplateFontInfo.Length == 2)
                        {
                            this.m_oSheetFontName = cLTemplateFontInfo.GetValue(0);
                            this.m_oSheetFontSize = cLTemplateFontInfo.GetValue(1);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed. Collections keep whatever was added before the
                // failing property, and later properties are not read.
                return false;
            }
            return true;
        }
    }
}
