/*
 * Wraps one Excel cell range that belongs to a page, keeping the area's id, owning page, repeat
 * index, read-only flag and the range's R1C1 address, plus cached size measurements. The
 * constructor that takes an index stores the range, caches its address and then measures it
 * through SetRangeDimensions. The constructor without an index skips measuring and sets the repeat
 * index to -1. The RANGE setter recomputes the cached address, so the address follows any range
 * assigned that way. dispose releases the range and nulls it, after which measuring does nothing.
 */
using System;
using System.Reflection;
namespace LorriNor
{
	internal class AreaBase : ICloneable
	{
		protected string m_targetId;
		protected string m_pageId;
		protected string m_Id;
		protected Page m_page;
		protected Microsoft.Office.Interop.Excel.Range m_range;
		protected string m_strAddr;
		protected int m_iRepeatIndex;
		protected bool m_bReadOnly;
		protected string m_strState = CommonUtil.NOTHING;
		protected int m_FontSetting = 256;
		protected int m_StatusFlags;
		protected bool m_bShowSecured;
		protected bool m_bSecured;
		protected Microsoft.Office.Interop.Excel.TextBox m_textBox;
		/// <summary>
		/// Row and column start at -1 and change only when ROW or COLUMN is assigned.
		/// </summary>
		private int m_nRow = -1;
		private int m_nColumn = -1;
		/// <summary>
		/// The four size fields are written only by SetRangeDimensions and only for ranges with
		/// wrapped text, so otherwise they stay 0.
		/// </summary>
		private double m_nSingleRowHeight;
		private double m_nSingleColWidth;
		private double m_nRangeHeight;
		private double m_nRangeWidth;
		public int ROW
		{
			get
			{
				return this.m_nRow;
			}
			set
			{
				this.m_nRow = value;
			}
		}
		public int COLUMN
		{
			get
			{
				return this.m_nColumn;
			}
			set
			{
				this.m_nColumn = value;
			}
		}
		public double ROWHEIGHT
		{
			get
			{
				return this.m_nSingleRowHeight;
			}
			set
			{
				this.m_nSingleRowHeight = value;
			}
		}
		public double RANGEHEIGHT
		{
			get
			{
				return this.m_nRangeHeight;
			}
			set
			{
				this.m_nRangeHeight = value;
			}
		}
		public double COLWIDTH
		{
			get
			{
				return this.m_nSingleColWidth;
			}
			set
			{
				this.m_nSingleColWidth = value;
			}
		}
		public double RANGEWIDTH
		{
			get
			{
				return this.m_nRangeWidth;
			}
			set
			{
				this.m_nRangeWidth = value;
			}
		}
		public string ID
		{
			get
			{
				return this.m_Id;
			}
		}
		public string ADDRESS
		{
			get
			{
				return this.m_strAddr;
			}
		}
		public Microsoft.Office.Interop.Excel.Range RANGE
		{
			get
			{
				return this.m_range;
			}
			set
			{
				this.m_range = value;
				// The value must not be null, because its address is read straight away.
				this.m_strAddr = this.m_range.get_Address(Missing.Value, Missing.Value, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);
			}
		}
		public string PAGE_ID
		{
			get
			{
				return this.m_pageId;
			}
		}
		public int REPEATINDEX
		{
			get
			{
				return this.m_iRepeatIndex;
			}
			set
			{
				this.m_iRepeatIndex = value;
			}
		}
		public bool READONLY
		{
			get
			{
				return this.m_bReadOnly;
			}
			set
			{
				this.m_bReadOnly = value;
			}
		}
		/// <summary>
		/// The base class always answers false, and subclasses may override it.
		/// </summary>
		public virtual bool SHOWSPECIALMASK
		{
			get
			{
				return false;
			}
		}
		public AreaBase()
		{
		}
		public AreaBase(string id, Microsoft.Office.Interop.Excel.Range range, string targetId, Page page, int idx)
		{
			this.m_Id = id;
			this.m_range = range;
			this.m_strAddr = this.m_range.get_Address(Missing.Value, Missing.Value, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);
			this.m_targetId = targetId;
			// The page must not be null, since its ID is read here.
			this.m_pageId = page.ID;
			this.m_page = page;
			this.m_iRepeatIndex = idx;
			this.SetRangeDimensions();
		}
		public AreaBase(string id, Microsoft.Office.Interop.Excel.Range range, string targetId, Page page)
		{
			this.m_Id = id;
			this.m_range = range;
			this.m_strAddr = this.m_range.get_Address(Missing.Value, Missing.Value, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1, Missing.Value, Missing.Value);
			this.m_targetId = targetId;
			this.m_pageId = page.ID;
			this.m_page = page;
			// Unlike the indexed constructor, this one does not call SetRangeDimensions, so the
			// cached sizes stay 0.
			this.m_iRepeatIndex = -1;
		}
		public virtual void dispose()
		{
			if (this.m_range != null)
			{
				// The range is released and then nulled, so a second dispose call or a later
				// SetRangeDimensions sees no range.
				ExcelBandage.ExcelBandageBase.Release(this.m_range, true);
				this.m_range = null;
			}
		}
		public virtual string GetFieldId()
		{
			return this.m_Id;
		}
		public virtual bool CopyFrom(string sValue, bool bShowErrMessage)
		{
			return true;
		}
		public virtual void SetReferenceValueToNull(int nRepeatCount, bool bCheckTextBox)
		{
			// The base class ignores both arguments and drops only the range reference; m_strAddr
			// keeps the old address.
			this.m_range = null;
		}
		public object Clone()
		{
			// MemberwiseClone gives a shallow copy, so the clone shares the same Range and Page
			// objects, and dispose on either releases the range both refer to.
			return base.MemberwiseClone();
		}
		public void SetRangeDimensions()
		{
			if (this.m_range != null)
			{
				if ((bool)this.m_range.WrapText)
				{
					try
					{
						// If any of these reads throws, the fields set before the failure keep
						// their new values.
						this.RANGEHEIGHT = (this.m_range.Height != null) ? Convert.ToDouble(this.m_range.Height) : 0.0;
						this.RANGEWIDTH = (this.m_range.Width != null) ? Convert.ToDouble(this.m_range.Width) : 0.0;
						this.ROWHEIGHT = (this.m_range.RowHeight != null) ? Convert.ToDouble(this.m_range.RowHeight) : 0.0;
						this.COLWIDTH = (this.m_range.ColumnWidth != null) ? Convert.ToDouble(this.m_range.ColumnWidth) : 0.0;
					}
					catch (Exception)
					{
						// For merged cells, the fallback takes row height and column width from
						// the top-left cell's whole row and column. For other ranges the exception
						// is swallowed and the sizes are left as they were.
						if ((bool)this.m_range.MergeCells)
						{
							this.ROWHEIGHT = (((Microsoft.Office.Interop.Excel.Range)this.m_range.Cells.get__Default(1, 1)).EntireRow.RowHeight != null) ? Convert.ToDouble(((Microsoft.Office.Interop.Excel.Range)this.m_range.Cells.get__Default(1, 1)).EntireRow.RowHeight) : 0.0;
							this.COLWIDTH = (((Microsoft.Office.Interop.Excel.Range)this.m_range.Cells.get__Default(1, 1)).EntireColumn.ColumnWidth != null) ? Convert.ToDouble(((Microsoft.Office.Interop.Excel.Range)this.m_range.Cells.get__Default(1, 1)).EntireColumn.ColumnWidth) : 0.0;
						}
					}
				}
			}
		}
		public string getPageName()
		{
			// Returns an empty string when there is no page, as after the parameterless
			// constructor.
			if (this.m_page != null)
			{
				return this.m_page.PAGENAME;
			}
			return "";
		}
	}
}
