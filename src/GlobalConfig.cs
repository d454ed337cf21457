/*
 * Keeps the field display options, watermark options and colours for datasheets, plus a working
 * temp folder, in one shared instance backed by the current user's registry. GetInstance builds it
 * on first use. The constructor sets up the temp folder, then Initialise(false) creates the view
 * and print subkeys with defaults if they are missing and loads the view set into the fields. The
 * getters and most setters work only on those in-memory fields. UpdateConfig writes them back to
 * the view or print key, and SetFieldEmphasisConfig calls it itself.
 * GetConfigurationForOptionSetting skips the fields and reads one saved option straight from the
 * registry.
 */
using System;
using System.Linq;
using System.Drawing;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>
    /// Other code reaches the single instance through GetInstance, because the constructor is
    /// private.
    /// </summary>
    class GlobalConfig
    {
        // the order of GetColorsConfig
        internal enum MarkupConfig { FieldColor, ModifiedFieldColor, MarkupFieldColor, SelectedColor, SelectedBgColor, ReadOnlyBgColor, DataBgColor }

        /// <summary>
        /// Assigned only by GetInstance, and only while it is still null, so every caller shares
        /// the first instance built.
        /// </summary>
        private static GlobalConfig globalConfig = null;//to make it singleton pattern

        /// <summary>
        /// Ends with a directory separator when it comes from the system temp folder or after
        /// CreateCustomTempFolder; a path read from the registry is kept exactly as stored.
        /// </summary>
        string m_strTempPath;
        /// <summary>
        /// Visibility flags loaded by Initialise from the view or print key; each is true only when
        /// the stored DWORD equals 1, so any other number reads as false.
        /// </summary>
        bool m_bShowLocks; 
        bool m_bShowSecures;
        bool m_bShowHolds;
        bool m_bShowDerived;
        bool m_bShowSecuredValues;
        bool m_bShowMarkups;
        bool m_bShowModified;
        /// <summary>
        /// Style flags for modified fields; by default bold and underline are off (0) and italic is
        /// on (1).
        /// </summary>
        bool m_bModifiedBold;
        bool m_bModifiedItalic;
        bool m_bModifiedUnderline;
        bool m_bShowFieldUnderline;
        bool m_bShowBorders;
        /// <summary>
        /// One flag per datasheet status, matched to DatasheetStatus values in
        /// GetConfigurationForOptionSetting.
        /// </summary>
        bool m_bShowDraftWatermark;
        bool m_bShowSubmittedWatermark;
        bool m_bShowCheckedWatermark;
        bool m_bShowIssuedWatermark;

        /// <summary>
        /// Stored in the registry as "R G B" strings; these fields are in the same order as
        /// MarkupConfig and GetColorsConfig.
        /// </summary>
        Color m_fieldColour;
        Color m_modifiedColour;
        Color m_markupColour;
        Color m_selectedColour;
        Color m_selectedBgColour;
        Color m_readOnlyBgColour;
        /// <summary>
        /// Never read from or written to the registry: Initialise sets it to white for print and
        /// LightBlue for view, and SetColorsConfig leaves it alone.
        /// </summary>
        Color m_dataBgColour;

        /// <summary>
        /// Set by CreateTempFolder only when it falls back to the system temp folder; otherwise it
        /// stays null unless set through LASTTEMPPATH.
        /// </summary>
        private string LastTempFolderLoc;
        /// <summary>
        /// True after Initialise(true); SetFieldEmphasisConfig then does nothing, since its
        /// UpdateConfig(false) call would otherwise write the loaded print values into the view
        /// key.
        /// </summary>
        public bool PrintInitialized;

        public string LASTTEMPPATH
        {
            get
            {
                return LastTempFolderLoc;
            }
            set
            {
                LastTempFolderLoc = value;
            }
        }

        public string TEMPPATH
        {
            get { return m_strTempPath; }
            set { m_strTempPath = value; }
        }


        /// <summary>
        /// Only prepares the temp folder; the option fields keep their default values (false, empty
        /// colours) until Initialise runs, which GetInstance does right after this.
        /// </summary>
        private GlobalConfig()
        {
            CreateTempFolder();
        }


        /// <summary>
        /// Expects three decimal numbers separated by single SPACE characters, e.g. "192 192 192"
        /// gives an opaque grey. Because Split is capped at 3 parts, any extra text ends up in the
        /// third part and makes byte.Parse throw. Fewer than three parts throws
        /// IndexOutOfRangeException, and a number outside 0–255 throws OverflowException. Alpha is
        /// always 255.
        /// </summary>
        private Color ParseStringToColor(string str)
        {
            char[] whitespace = new char[] { CommonUtil.SPACE };
            string[] sArray = str.Split(whitespace, 3);

            return Color.FromArgb(byte.Parse(sArray[0]), byte.Parse(sArray[1]) , byte.Parse(sArray[2]));
        }


        /// <summary>
        /// Inverse of ParseStringToColor: a colour with components 255, 0, 0 becomes "255 0 0".
        /// Alpha is dropped, so a translucent colour reads back as opaque.
        /// </summary>
        private string ParseColorToString(Color color)
        {
            
            return color.R.ToString() + CommonUtil.SPACE.ToString() + color.G.ToString() + CommonUtil.SPACE.ToString() + color.B.ToString();
        }


        //read parameters from registry
        public void Initialise(bool bPrint)
        {

            // Records which set was loaded; SetFieldEmphasisConfig checks this flag.
            PrintInitialized = bPrint;
            RegistryKey currentUserRK = Registry.CurrentUser;

            RegistryKey viewRK = null;
            RegistryKey printRK = null;

            try
            {
                // Both keys are opened writable even though only one is read below, because a
                // missing key is created and seeded here.
                viewRK = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_VIEW, true);
                printRK = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_PRINT, true);

                // A missing key is created with defaults equal to the fallbacks passed to GetValue
                // below, so a first run and a key with absent values load the same settings. A key
                // that already exists is left as it is, even if some of its values are missing.
                if (viewRK == null)
                {
                    viewRK = currentUserRK.CreateSubKey(CommonUtil.EXCELDATASHEETKEY_VIEW);
                    viewRK.SetValue(CommonUtil.ShowLocks, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowSecures, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowHolds, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowDerived, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowSecuredValues, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowMarkups, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowFieldUnderline, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowBorders, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowModified, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ModifiedBold, 0, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ModifiedItalic, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ModifiedUnderline, 0, RegistryValueKind.DWord);

                    viewRK.SetValue(CommonUtil.ShowDraftWatermark, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowSubmittedWatermark, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowCheckedWatermark, 1, RegistryValueKind.DWord);
                    viewRK.SetValue(CommonUtil.ShowIssuedWatermark, 1, RegistryValueKind.DWord);

                    viewRK.SetValue(CommonUtil.FieldColour, "0 0 255", RegistryValueKind.String);
                    viewRK.SetValue(CommonUtil.ModifiedColour, "255 0 0", RegistryValueKind.String);
                    viewRK.SetValue(CommonUtil.MarkupColour, "0 0 255", RegistryValueKind.String);
                    viewRK.SetValue(CommonUtil.SelectedColour, "255 0 0", RegistryValueKind.String);
                    viewRK.SetValue(CommonUtil.SelectedBgColour, "192 192 192", RegistryValueKind.String);
                    viewRK.SetValue(CommonUtil.ReadOnlyBgColour, "168 168 168", RegistryValueKind.String);
                }

                // The print defaults differ from the view defaults only in the selected,
                // selected-background and read-only colours, which are all white (255 255 255).
                if (printRK == null)
                {
                    printRK = currentUserRK.CreateSubKey(CommonUtil.EXCELDATASHEETKEY_PRINT);
                    printRK.SetValue(CommonUtil.ShowLocks, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowSecures, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowHolds, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowDerived, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowSecuredValues, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowMarkups, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowFieldUnderline, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowBorders, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowModified, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ModifiedBold, 0, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ModifiedItalic, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ModifiedUnderline, 0, RegistryValueKind.DWord);

                    printRK.SetValue(CommonUtil.ShowDraftWatermark, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowSubmittedWatermark, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowCheckedWatermark, 1, RegistryValueKind.DWord);
                    printRK.SetValue(CommonUtil.ShowIssuedWatermark, 1, RegistryValueKind.DWord);

                    printRK.SetValue(CommonUtil.FieldColour, "0 0 255", RegistryValueKind.String);
                    printRK.SetValue(CommonUtil.ModifiedColour, "255 0 0", RegistryValueKind.String);
                    printRK.SetValue(CommonUtil.MarkupColour, "0 0 255", RegistryValueKind.String);
                    printRK.SetValue(CommonUtil.SelectedColour, "255 255 255", RegistryValueKind.String);
                    printRK.SetValue(CommonUtil.SelectedBgColour, "255 255 255", RegistryValueKind.String);
                    printRK.SetValue(CommonUtil.ReadOnlyBgColour, "255 255 255", RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                // Any registry failure in the open or seed step is rethrown as a plain Exception
                // carrying the original message and stack trace, so callers can't catch a more
                // specific type.
                throw new Exception("Reading parameters from Registry failed. Please check your Registry Configuration. Error: " + ex.Message + ex.StackTrace);
            }


            // Only the chosen key feeds the fields; the other one is just ensured to exist and is
            // closed at the end.
            RegistryKey keyToDo = null;
            if(!bPrint)
                keyToDo = viewRK;
            else
                keyToDo = printRK;


            // GetValue returns a stored DWORD as an int and uses the second argument only when the
            // value name is absent; a value stored as another kind, such as a string, makes the
            // cast throw InvalidCastException.
            m_bShowLocks = ((int)keyToDo.GetValue(CommonUtil.ShowLocks, 1)) == 1;
            m_bShowSecures = ((int)keyToDo.GetValue(CommonUtil.ShowSecures, 1)) == 1;
            m_bShowHolds = ((int)keyToDo.GetValue(CommonUtil.ShowHolds, 1)) == 1;
            m_bShowDerived = ((int)keyToDo.GetValue(CommonUtil.ShowDerived, 1)) == 1;
            m_bShowSecuredValues = ((int)keyToDo.GetValue(CommonUtil.ShowSecuredValues, 1)) == 1;
            m_bShowMarkups = ((int)keyToDo.GetValue(CommonUtil.ShowMarkups, 1)) == 1;
            m_bShowFieldUnderline = ((int)keyToDo.GetValue(CommonUtil.ShowFieldUnderline, 1)) == 1;
            m_bShowBorders = ((int)keyToDo.GetValue(CommonUtil.ShowBorders, 1)) == 1;
            m_bShowModified = ((int)keyToDo.GetValue(CommonUtil.ShowModified, 1)) == 1;
            m_bModifiedBold = ((int)keyToDo.GetValue(CommonUtil.ModifiedBold, 0)) == 1;
            m_bModifiedItalic = ((int)keyToDo.GetValue(CommonUtil.ModifiedItalic, 1)) == 1;
            m_bModifiedUnderline = ((int)keyToDo.GetValue(CommonUtil.ModifiedUnderline, 0)) == 1;
            m_bShowDraftWatermark = ((int)keyToDo.GetValue(CommonUtil.ShowDraftWatermark, 1)) == 1;
            m_bShowSubmittedWatermark = ((int)keyToDo.GetValue(CommonUtil.ShowSubmittedWatermark, 1)) == 1;
            m_bShowCheckedWatermark = ((int)keyToDo.GetValue(CommonUtil.ShowCheckedWatermark, 1)) == 1;
            m_bShowIssuedWatermark = ((int)keyToDo.GetValue(CommonUtil.ShowIssuedWatermark, 1)) == 1;

            // Colour values must be REG_SZ strings for the cast to succeed, and must follow the "R
            // G B" form that ParseStringToColor accepts.
            string fieldColorStr = (string)keyToDo.GetValue(CommonUtil.FieldColour, "0 0 255");
            m_fieldColour = ParseStringToColor(fieldColorStr);

            string modifiedColorStr = (string)keyToDo.GetValue(CommonUtil.ModifiedColour, "255 0 0");
            m_modifiedColour = ParseStringToColor(modifiedColorStr);


            string markupColorStr = (string)keyToDo.GetValue(CommonUtil.MarkupColour, "0 0 255");
            m_markupColour = ParseStringToColor(markupColorStr);

            // These defaults depend on bPrint, so they match what the seeding above writes into
            // each key.
            string defaultStr_Selected = (bPrint) ? "255 255 255" : "255 0 0";
            string selectedColorStr = (string)keyToDo.GetValue(CommonUtil.SelectedColour, defaultStr_Selected);
            m_selectedColour = ParseStringToColor(selectedColorStr);

            string defaultStr_SelectedBg = (bPrint) ? "255 255 255" : "192 192 192";
            string selectedBgColorStr = (string)keyToDo.GetValue(CommonUtil.SelectedBgColour, defaultStr_SelectedBg);
            m_selectedBgColour = ParseStringToColor(selectedBgColorStr);

            string defaultStr_ReadOnlyBg = (bPrint) ? "255 255 255" : "168 168 168";
            string readOnlyBgColorStr = (string)keyToDo.GetValue(CommonUtil.ReadOnlyBgColour, defaultStr_ReadOnlyBg);
            m_readOnlyBgColour = ParseStringToColor(readOnlyBgColorStr);

            m_dataBgColour = (bPrint) ? Color.FromArgb(255, 255, 255) : Color.LightBlue;
            // Both keys were opened only for this call and are closed here.
            viewRK.Close();
            printRK.Close();
        }

        /// <summary>
        /// The first call creates the instance and loads the view settings. Later calls return the
        /// same object with whatever set was last loaded, so a caller that needs print settings
        /// must call Initialise(true) on it.
        /// </summary>
        public static GlobalConfig GetInstance()
        {

            if (globalConfig == null)
            {
                globalConfig = new GlobalConfig();
                globalConfig.Initialise(false);
            }

            return globalConfig;
        }

        /// <summary>
        /// This getter and the ones below return the in-memory value, which includes Set calls not
        /// yet saved and can differ from the registry.
        /// </summary>
        public bool GetFieldLock()
        {
            return m_bShowLocks;
        }


        public bool GetFieldSecures()
        {
            return m_bShowSecures;
        }

        public bool GetFieldHolds()
        {
            return m_bShowHolds;
        }

        public bool GetFieldDerived()
        {
            return m_bShowDerived;
        }

        public bool GetFieldSecuredValues()
        {
            return m_bShowSecuredValues;
        }

        public bool GetFieldMarkups()
        {
            return m_bShowMarkups;
        }

        public bool GetFieldModified()
        {
            return m_bShowModified;
        }
        public bool GetFieldBold()
        {
            return m_bModifiedBold;
        }
        public bool GetFieldItalic()
        {
            return m_bModifiedItalic;
        }
        public bool GetModifiedFieldUnderline()
        {
            return m_bModifiedUnderline;
        }

        /// <summary>
        /// Copies all four watermark flags into the caller's variables in one call; their values on
        /// entry are ignored.
        /// </summary>
        public void GetWatermarkConfig(ref bool bShowDraftWatermark, ref bool bShowSubmittedWatermark, ref bool bShowCheckedWatermark, ref bool bShowIssuedWatermark)
        {
            bShowDraftWatermark = m_bShowDraftWatermark;
            bShowSubmittedWatermark = m_bShowSubmittedWatermark;
            bShowCheckedWatermark = m_bShowCheckedWatermark;
            bShowIssuedWatermark = m_bShowIssuedWatermark;
        }

        public bool GetWatermarkShowDraft()
        {
            return m_bShowDraftWatermark;
        }

        public bool GetWatermarkShowSubmitted()
        {
            return m_bShowSubmittedWatermark;
        }

        public bool GetWatermarkShowChecked()
        {
            return m_bShowCheckedWatermark;
        }

        public bool GetWatermarkShowIssued()
        {
            return m_bShowIssuedWatermark;
        }

        /// <summary>
        /// Appends the seven colours in MarkupConfig order, so the enum values work as indexes only
        /// if the list starts empty; an existing list gets them after its current items.
        /// </summary>
        public void GetColorsConfig(ArrayList colors)
        {
            colors.Add(m_fieldColour);
            colors.Add(m_modifiedColour);
            colors.Add(m_markupColour);
            colors.Add(m_selectedColour);
            colors.Add(m_selectedBgColour);
            colors.Add(m_readOnlyBgColour);
            colors.Add(m_dataBgColour);
        }


        /// <summary>
        /// Replaces all twelve field flags in memory only; call UpdateConfig to save them. The
        /// parameter order differs from the field order, with underline and borders before markups.
        /// </summary>
        public void SetFieldConfig(bool bShowLocks, bool bShowSecures, bool bShowHolds, bool bShowDerived,
            bool bShowSecuredValues, bool bShowFieldUnderline, bool bShowBorders, bool bShowMarkups, bool bShowModified,
            bool bModifiedBold, bool bModifiedItalic, bool bModifiedUnderline)
        {
            m_bShowLocks = bShowLocks;
            m_bShowSecures = bShowSecures;
            m_bShowHolds = bShowHolds;
            m_bShowDerived = bShowDerived;
            m_bShowSecuredValues = bShowSecuredValues;
            m_bShowFieldUnderline = bShowFieldUnderline;
            m_bShowBorders = bShowBorders;
            m_bShowMarkups = bShowMarkups;
            m_bShowModified = bShowModified;
            m_bModifiedBold = bModifiedBold;
            m_bModifiedItalic = bModifiedItalic;
            m_bModifiedUnderline = bModifiedUnderline;
        }

        /// <summary>
        /// Changes only the modified-field styling and saves at once to the view key through
        /// UpdateConfig(false), which also writes every other current field and colour. It returns
        /// early without changing anything when the print set was loaded.
        /// </summary>
        public void SetFieldEmphasisConfig(bool bShowModified, bool bModifiedBold, bool bModifiedItalic, bool bModifiedUnderline)
        {
            if (PrintInitialized)
                return;

            m_bShowModified = bShowModified;
            m_bModifiedBold = bModifiedBold;
            m_bModifiedItalic = bModifiedItalic;
            m_bModifiedUnderline = bModifiedUnderline;

            UpdateConfig(false);

        }

        /// <summary>
        /// Changes the flags in memory only, like SetFieldConfig.
        /// </summary>
        public void SetWatermarkConfig(bool bShowDraftWatermark, bool bShowSubmittedWatermark, bool bShowCheckedWatermark, bool bShowIssuedWatermark)
        {
            m_bShowDraftWatermark = bShowDraftWatermark;
            m_bShowSubmittedWatermark = bShowSubmittedWatermark;
            m_bShowCheckedWatermark = bShowCheckedWatermark;
            m_bShowIssuedWatermark = bShowIssuedWatermark;
        }

        /// <summary>
        /// Reads entries 0–5 by MarkupConfig index, so DataBgColor, if present, is ignored and the
        /// data background keeps the value Initialise gave it. Each of those six entries must be a
        /// boxed Color, or the index or the cast throws.
        /// </summary>
        public void SetColorsConfig(ArrayList colors)
        {
            m_fieldColour = (Color)(colors[(int)MarkupConfig.FieldColor]);
            m_modifiedColour = (Color)(colors[(int)MarkupConfig.ModifiedFieldColor]);
            m_markupColour = (Color)(colors[(int)MarkupConfig.MarkupFieldColor]);
            m_selectedColour = (Color)(colors[(int)MarkupConfig.SelectedColor]);
            m_selectedBgColour = (Color)(colors[(int)MarkupConfig.SelectedBgColor]);
            m_readOnlyBgColour = (Color)(colors[(int)MarkupConfig.ReadOnlyBgColor]);

        }


       /// <summary>
       /// Writes every flag and the six stored colours to the view or print key. Booleans go in as
       /// DWORD 1 or 0, which matches the "== 1" test in Initialise. The key must already exist, as
       /// Initialise ensures, because OpenSubKey returns null for a missing key.
       /// </summary>
       public void UpdateConfig(bool bPrint)
        {
            RegistryKey currentUserRK = Registry.CurrentUser;

            RegistryKey keyToDo = null;
            if (!bPrint)
                keyToDo = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_VIEW, true);
            else
                keyToDo = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_PRINT, true);


            keyToDo.SetValue(CommonUtil.ShowLocks, m_bShowLocks, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowSecures, m_bShowSecures, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowHolds, m_bShowHolds, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowDerived, m_bShowDerived, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowSecuredValues, m_bShowSecuredValues, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowFieldUnderline, m_bShowFieldUnderline, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowBorders, m_bShowBorders, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowMarkups, m_bShowMarkups, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowModified, m_bShowModified, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ModifiedBold, m_bModifiedBold, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ModifiedItalic, m_bModifiedItalic, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ModifiedUnderline, m_bModifiedUnderline, RegistryValueKind.DWord);

            keyToDo.SetValue(CommonUtil.ShowDraftWatermark, m_bShowDraftWatermark, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowSubmittedWatermark, m_bShowSubmittedWatermark, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowCheckedWatermark, m_bShowCheckedWatermark, RegistryValueKind.DWord);
            keyToDo.SetValue(CommonUtil.ShowIssuedWatermark, m_bShowIssuedWatermark, RegistryValueKind.DWord);

            keyToDo.SetValue(CommonUtil.FieldColour, ParseColorToString(m_fieldColour), RegistryValueKind.String);
            keyToDo.SetValue(CommonUtil.ModifiedColour, ParseColorToString(m_modifiedColour), RegistryValueKind.String);
            keyToDo.SetValue(CommonUtil.MarkupColour, ParseColorToString(m_markupColour), RegistryValueKind.String);
            keyToDo.SetValue(CommonUtil.SelectedColour, ParseColorToString(m_selectedColour), RegistryValueKind.String);
            keyToDo.SetValue(CommonUtil.SelectedBgColour, ParseColorToString(m_selectedBgColour), RegistryValueKind.String);
            keyToDo.SetValue(CommonUtil.ReadOnlyBgColour, ParseColorToString(m_readOnlyBgColour), RegistryValueKind.String);
            keyToDo.Close();
        }

       /// <summary>
       /// Looks up a watermark status only; passing -1 turns off the other two lookups.
       /// </summary>
       public bool GetConfigurationForOptionSetting(bool bPrint, int iMark)
       {
            return GetConfigurationForOptionSetting(bPrint, iMark, -1, -1);
       }

       /// <summary>
       /// Reads one option from the registry rather than from the fields, so it reports the saved
       /// state. Each of iMark, iStatus and iField is skipped when -1. If more than one is given, a
       /// later switch overwrites an earlier result, so iField wins over iStatus, which wins over
       /// iMark. A value that matches no case leaves the result unchanged, which is false if
       /// nothing else matched. E.g. (false, -1, (int)FieldStatus.Lock, -1) returns the saved view
       /// ShowLocks.
       /// </summary>
       public bool GetConfigurationForOptionSetting(bool bPrint, int iMark, int iStatus, int iField)
       {
            RegistryKey currentUserRK = Registry.CurrentUser;
            RegistryKey keyToDo = null;
            if (!bPrint)
                keyToDo = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_VIEW, true);
            else
                keyToDo = currentUserRK.OpenSubKey(CommonUtil.EXCELDATASHEETKEY_PRINT, true);

            bool bRetVal = false;

            if (iMark != -1)
            {
                switch (iMark)
                {
                    case (int)DatasheetStatus.CURRENT:
                        // Fallbacks here and below equal the seeding defaults in Initialise.
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowDraftWatermark, 1)) == 1;
                        break;
                    case (int)DatasheetStatus.SUBMITTED:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowSubmittedWatermark, 1)) == 1;
                        break;
                    case (int)DatasheetStatus.CHECKED:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowCheckedWatermark, 1)) == 1;
                        break;
                    case (int)DatasheetStatus.ISSUED:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowIssuedWatermark, 1)) == 1;
                        break;
                }
            }

            if (iStatus != -1)
            {
                switch (iStatus)
                {
                    case (int)FieldStatus.Modified:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowModified, 1)) == 1;
                        break;
                    case (int)FieldStatus.Lock:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowLocks, 1)) == 1;
                        break;
                    case (int)FieldStatus.Holds:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowHolds, 1)) == 1;
                        break;
                    case (int)FieldStatus.Secure:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowSecures, 1)) == 1;
                        break;
                    case (int)FieldStatus.Derived:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowDerived, 1)) == 1;
                        break;
                    case (int)FieldStatus.Markup:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowMarkups, 1)) == 1;
                        break;
                    case (int)FieldStatus.Underline:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowFieldUnderline, 1)) == 1;
                        break;
                    case (int)FieldStatus.Border:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ShowBorders, 1)) == 1;
                        break;
                }
            }

            if (iField != -1)
            {
                switch (iField)
                {
                    case (int)FieldStyle.Bold:
                        // Bold and underline fall back to 0 (off) and italic to 1 (on), as when
                        // the keys are seeded.
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ModifiedBold, 0)) == 1;
                        break;
                    case (int)FieldStyle.Italic:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ModifiedItalic, 1)) == 1;
                        break;
                    case (int)FieldStyle.Underline:
                        bRetVal = ((int)keyToDo.GetValue(CommonUtil.ModifiedUnderline, 0)) == 1;
                        break;
                }
            }

            keyToDo.Close();
            return bRetVal;
        }


        /// <summary>
        /// Picks the temp folder: the TempLocation value from the directories key, which is created
        /// if missing, or, when that value is absent, a folder for this process under the system
        /// temp path. In both cases the folder is created if it doesn't exist.
        /// </summary>
        public void CreateTempFolder()
        {

            RegistryKey currentUserRK = Registry.CurrentUser;
            RegistryKey dirRK = currentUserRK.CreateSubKey(CommonUtil.EXCELDATASHEETKEY_DIRECTORIES);


            //set temp file path
            string strTempLoc = (string)dirRK.GetValue(CommonUtil.TempLocation);

            //if empty, then put it in user's temp directory
            if (strTempLoc == null)
            {
                // The process id gives each running instance its own folder: with id 4242 the path
                // becomes the system temp path plus "XLDSE4242". The separator is added only after
                // the folder is created, and only this branch fills LASTTEMPPATH.
                this.m_strTempPath = Path.GetTempPath() + "XLDSE" + System.Diagnostics.Process.GetCurrentProcess().Id;
                if (!Directory.Exists(m_strTempPath))
                {
                    Directory.CreateDirectory(m_strTempPath);
                }

                this.m_strTempPath += Path.DirectorySeparatorChar;
                LASTTEMPPATH = TEMPPATH;
            }
            else
            {

                // Used exactly as stored, without a trailing separator; CreateCustomTempFolder
                // appends one when it is called.
                this.m_strTempPath = (string)dirRK.GetValue(CommonUtil.TempLocation);

                //validate location
                if (!Directory.Exists(m_strTempPath))
                {
                    Directory.CreateDirectory(m_strTempPath);
                }

            }
           
        }

        /// <summary>
        /// Works on whatever TEMPPATH holds, e.g. a path set through the property: "D:\tmp" becomes
        /// "D:\tmp\" and the folder is created if it is missing.
        /// </summary>
        public void CreateCustomTempFolder()
        {
            if (!this.m_strTempPath.EndsWith("\\"))
            {
                this.m_strTempPath = this.m_strTempPath = this.m_strTempPath + "\\";
            }

            if (!Directory.Exists(m_strTempPath))
            {
                Directory.CreateDirectory(m_strTempPath);
            }
        }

        /// <summary>
        /// Checks a candidate temp path and shows an error box on failure: first for any character
        /// from Path.GetInvalidPathChars, then for an empty string. Otherwise it returns true; it
        /// doesn't check whether the folder exists or can be created.
        /// </summary>
        public bool IsValidateTempFolder(string path)
        {
            string invalidChars = new String(Path.GetInvalidPathChars());

            foreach (char c in invalidChars)
            {
                if (path.Contains(c.ToString()))
                {


                    MessageBox.Show("The temporary file path contains invalid characters", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
            }
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("The temporary file path location is empty", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Like the other getters, these return the in-memory flags, which only Initialise and
        /// SetFieldConfig change.
        /// </summary>
        public bool GetShowFieldUnderline()
        {
            return this.m_bShowFieldUnderline;
        }

        public bool GetShowBorders()
        {
            return this.m_bShowBorders;
        }
    }
}
