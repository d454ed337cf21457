/*
 * Manages one sketch field on a worksheet page that can hold up to three parts, a picture, an
 * attachment and an OLE object, each kept in its own slot of m_SketchAreas and handled by its own
 * ISketchArea. Selection, editing, properties, style and value reading go to the first filled slot
 * found by GetSketchArea, so a picture comes before an attachment and both come before an OLE
 * object. InsertObject and DeleteObject run dialogs that change the slots, while SetValue and Init
 * rebuild them from the VALUE attribute of an XML node. The save paths encode whatever slots
 * remain and post them to the datasheet service together with the field's scaled bounds.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace LorriNor
{
	internal class SketchArea : AreaBase, ISketchArea, IArea, ICloneable
	{
		public Page MyPage
		{
			get
			{
				return this.m_page;
			}
			set
			{
				this.m_page = value;
			}
		}

		public string State
		{
			get
			{
				return this.m_strState;
			}
			set
			{
				this.m_strState = value;
			}
		}

		public string TargetId
		{
			get
			{
				return this.m_targetId;
			}
			set
			{
				this.m_targetId = value;
			}
		}

		/// <summary>
		/// returns the first filled slot in index order, so slot 0 wins over 1 and 1 over 2; it
		/// returns null when all three are empty, and every caller checks for that before
		/// delegating
		/// </summary>
		private ISketchArea GetSketchArea()
		{
			foreach (ISketchArea sketchArea in this.m_SketchAreas)
			{
				if (sketchArea != null)
				{
					return sketchArea;
				}
			}
			return null;
		}

		/// <summary>
		/// dRatio scales the range's Excel coordinates into the integer bounds that InsertObject
		/// computes and every request then sends
		/// </summary>
		public SketchArea(string id, Range range, string targetId, double dRatio, Page page) : base(id, range, targetId, page)
		{
			this.m_dRatio = dRatio;
		}

		public void Paste()
		{
		}

		public void InsertObject()
		{
			// once an OLE object holds the field, inserting again is left entirely to it, and none
			// of the dialog or request steps below run
			if (this.m_SketchAreas[2] != null)
			{
				this.m_SketchAreas[2].InsertObject();
				return;
			}
			// each value is scaled and then truncated to int, and Bottom and Right add the
			// truncated scaled size to the truncated start; e.g. Top 15.75 and Height 30 at ratio
			// 1.5 give Top 23 and Bottom 23 + 45 = 68
			this.Top = (int) ((double) this.RANGE.Top * this.DRatio);
			this.Bottom = this.Top + (int) ((double) this.RANGE.Height * this.DRatio);
			this.Left = (int) ((double) this.RANGE.Left * this.DRatio);
			this.Right = this.Left + (int) ((double) this.RANGE.Width * this.DRatio);
			// the dialog opens filled with the current picture and attachment; Cancel returns with
			// only the recalculated bounds changed, and no slot, file or request is touched
			using (EditSketchFieldForm EditSketchFieldForm = new EditSketchFieldForm())
			{
				if (this.m_SketchAreas[0] != null)
				{
					// these casts rely on slot 0 holding a SketchAreaPicture and slot 1 a
					// SketchAreaAttachment, as every assignment in this class keeps them
					SketchAreaPicture sketchAreaPicture = (SketchAreaPicture) this.m_SketchAreas[0];
					EditSketchFieldForm.PreviewFileName = sketchAreaPicture.FileName;
					EditSketchFieldForm.PreviewFilePath = sketchAreaPicture.FilePath;
				}
				if (this.m_SketchAreas[1] != null)
				{
					SketchAreaAttachment sketchAreaAttachment = (SketchAreaAttachment) this.m_SketchAreas[1];
					EditSketchFieldForm.AttachmentFileName = sketchAreaAttachment.FileName;
					EditSketchFieldForm.AttachmentFilePath = sketchAreaAttachment.FilePath;
				}
				if (EditSketchFieldForm.ShowDialog() == DialogResult.Cancel)
				{
					return;
				}
				string oleFilePath = null;
				if (EditSketchFieldForm.InsertObjectOle)
				{
					// an OLE object takes the place of the picture and the attachment (the other branch replaces them itself
					// and sends the files that the dialog names)
					this.CleanSketchArea();
					// both paths are cleared so the encoded parameter below carries only the OLE
					// file; CleanSketchArea has already posted an emptied field, so this branch
					// sends two requests, and the OLE slot is set only after its InsertObject
					// returns
					EditSketchFieldForm.PreviewFilePath = EditSketchFieldForm.AttachmentFilePath = null;
					SketchAreaOle sketchAreaOle = new SketchAreaOle(this);
					sketchAreaOle.InsertObject();
					this.m_SketchAreas[2] = sketchAreaOle;
					oleFilePath = sketchAreaOle.FilePath;
				}
				else
				{
					if (this.m_SketchAreas[0] != null)
					{
						// the picture shown goes: the field's update draws the one chosen now
						this.m_SketchAreas[0].DeleteObject();
						this.m_SketchAreas[0] = null;
					}
					if (!string.IsNullOrEmpty(EditSketchFieldForm.PreviewFilePath))
					{
						this.m_SketchAreas[0] = new SketchAreaPicture(this)
						{
							FilePath = EditSketchFieldForm.PreviewFilePath,
							FileName = EditSketchFieldForm.PreviewFileName
						};
					}
					// a named attachment replaces the slot; with no path, any old attachment shape
					// is removed and the slot emptied
					if (!string.IsNullOrEmpty(EditSketchFieldForm.AttachmentFilePath))
					{
						this.m_SketchAreas[1] = new SketchAreaAttachment(this)
						{
							FilePath = EditSketchFieldForm.AttachmentFilePath,
							FileName = EditSketchFieldForm.AttachmentFileName
						};
					}
					else if (this.m_SketchAreas[1] != null)
					{
						this.m_SketchAreas[1].DeleteObject();
						this.m_SketchAreas[1] = null;
					}
					// only the first filled slot is drawn, so when there is both a picture and an
					// attachment, only the picture gets InsertObject
					ISketchArea sketchArea = this.GetSketchArea();
					if (sketchArea != null)
					{
						sketchArea.InsertObject();
					}
				}
				// the request carries the dialog's values rather than the slots', and an OLE path
				// only when the OLE branch ran
				string param = SketchDataEncoder.Encode(EditSketchFieldForm.PreviewFilePath, EditSketchFieldForm.PreviewFileName, EditSketchFieldForm.AttachmentFilePath, EditSketchFieldForm.AttachmentFileName, oleFilePath);
				StringBuilder request = new StringBuilder();
				request.AppendFormat(CommonUtil.SETSKETCHFIELD_REQUEST, new object[]
				{
					this.TargetId,
					this.PAGE_ID,
					this.ID,
					this.Left.ToString(),
					this.Top.ToString(),
					this.Right.ToString(),
					this.Bottom.ToString(),
					param
				});
				StringBuilder builder = new StringBuilder();
				RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSKETCHFIELD_REQUEST_METHOD, request.ToString(), builder, true);
				// File.Exists returns false for null, so a file is deleted only after an OLE
				// insert, and only once the request has been posted
				if (File.Exists(oleFilePath))
				{
					File.Delete(oleFilePath);
				}
			}
		}

		public bool DeleteObject()
		{
			// any status other than CURRENT blocks the change: a message is shown and true is
			// returned with the slots untouched
			if (this.m_page.STATUS != DatasheetStatus.CURRENT)
			{
				// text is built only for SUBMITTED, CHECKED and ISSUED; for any other non-current
				// status the box shows empty text
				string message = this.CantModifyIssuedDatasheetMessage();
				MessageBox.Show(message, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return true;
			}
			ClearSketchFieldsPresenter clearSketchFieldsPresenter = new ClearSketchFieldsPresenter();
			// filled slots start untouched and empty ones disabled; only parts the user switches
			// to unset are removed afterwards, and Cancel returns false with nothing changed
			clearSketchFieldsPresenter.PreviewImage = ((this.m_SketchAreas[0] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.untouched);
			clearSketchFieldsPresenter.Attachment = ((this.m_SketchAreas[1] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.untouched);
			clearSketchFieldsPresenter.OleObject = ((this.m_SketchAreas[2] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.untouched);
			using (ClearSketchFieldsForm clearSketchFieldsForm = new ClearSketchFieldsForm
			{
				Presenter = clearSketchFieldsPresenter
			})
			{
				if (clearSketchFieldsForm.ShowDialog() == DialogResult.Cancel)
				{
					return false;
				}
			}
			// removals run within the scope returned by UnprotectPage, and the save that follows
			// posts the remaining parts even when none was unset
			using (this.MyPage.UnprotectPage())
			{
				if (clearSketchFieldsPresenter.PreviewImage == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[0].DeleteObject();
					this.m_SketchAreas[0] = null;
				}
				if (clearSketchFieldsPresenter.Attachment == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[1].DeleteObject();
					this.m_SketchAreas[1] = null;
				}
				if (clearSketchFieldsPresenter.OleObject == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[2].DeleteObject();
					this.m_SketchAreas[2] = null;
				}
			}
			this.PerformSave(false);
			return true;
		}

		private string CantModifyIssuedDatasheetMessage()
		{
			string text = "";
			if (this.m_page.STATUS == DatasheetStatus.SUBMITTED || this.m_page.STATUS == DatasheetStatus.CHECKED || this.m_page.STATUS == DatasheetStatus.ISSUED)
			{
				if (this.m_page.STATUS == DatasheetStatus.SUBMITTED)
				{
					text = text + "A " + CommonUtil.SUBMITTED;
				}
				if (this.m_page.STATUS == DatasheetStatus.CHECKED)
				{
					text = text + "A " + CommonUtil.CHECKED;
				}
				if (this.m_page.STATUS == DatasheetStatus.ISSUED)
				{
					text = text + "An " + CommonUtil.ISSUED;
				}
				text += " datasheet can't be modified.";
			}
			return text;
		}

		/// <summary>
		/// the same removal as DeleteObject but with no dialog and no status check: every filled
		/// slot is preset to unset, so all parts go and an empty field is saved
		/// </summary>
		public bool CleanSketchArea()
		{
			ClearSketchFieldsPresenter clearSketchFieldsPresenter = new ClearSketchFieldsPresenter();
			clearSketchFieldsPresenter.PreviewImage = ((this.m_SketchAreas[0] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.unset);
			clearSketchFieldsPresenter.Attachment = ((this.m_SketchAreas[1] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.unset);
			clearSketchFieldsPresenter.OleObject = ((this.m_SketchAreas[2] == null) ? ClearSketchFieldsPresenter.ButtonState.disabled : ClearSketchFieldsPresenter.ButtonState.unset);
			using (this.MyPage.UnprotectPage())
			{
				if (clearSketchFieldsPresenter.PreviewImage == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[0].DeleteObject();
					this.m_SketchAreas[0] = null;
				}
				if (clearSketchFieldsPresenter.Attachment == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[1].DeleteObject();
					this.m_SketchAreas[1] = null;
				}
				if (clearSketchFieldsPresenter.OleObject == ClearSketchFieldsPresenter.ButtonState.unset)
				{
					this.m_SketchAreas[2].DeleteObject();
					this.m_SketchAreas[2] = null;
				}
			}
			this.PerformSave(false);
			return true;
		}

		/// <summary>
		/// gathers each filled slot's file name and path, with empty slots giving null, and saves
		/// the OLE part before reading its FilePath; it then encodes the five values and posts them
		/// with the field ids and the current bounds, always returning true
		/// </summary>
		public bool PerformSave(bool ByUserRequest)
		{
			string pictureFileName = null;
			string pictureFilePath = null;
			string attachmentFileName = null;
			string attachmentFilePath = null;
			string oleFilePath = null;
			if (this.m_SketchAreas[0] != null)
			{
				SketchAreaPicture sketchAreaPicture = (SketchAreaPicture) this.m_SketchAreas[0];
				pictureFileName = sketchAreaPicture.FileName;
				pictureFilePath = sketchAreaPicture.FilePath;
			}
			if (this.m_SketchAreas[1] != null)
			{
				SketchAreaAttachment sketchAreaAttachment = (SketchAreaAttachment) this.m_SketchAreas[1];
				attachmentFileName = sketchAreaAttachment.FileName;
				attachmentFilePath = sketchAreaAttachment.FilePath;
			}
			if (this.m_SketchAreas[2] != null)
			{
				SketchAreaOle sketchAreaOle = (SketchAreaOle) this.m_SketchAreas[2];
				sketchAreaOle.PerformSave(ByUserRequest);
				oleFilePath = sketchAreaOle.FilePath;
			}
			string param = SketchDataEncoder.Encode(pictureFilePath, pictureFileName, attachmentFilePath, attachmentFileName, oleFilePath);
			StringBuilder request = new StringBuilder();
			request.AppendFormat(CommonUtil.SETSKETCHFIELD_REQUEST, new object[]
			{
				this.TargetId,
				this.PAGE_ID,
				this.ID,
				this.Left.ToString(),
				this.Top.ToString(),
				this.Right.ToString(),
				this.Bottom.ToString(),
				param
			});
			StringBuilder builder = new StringBuilder();
			RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSKETCHFIELD_REQUEST_METHOD, request.ToString(), builder, true);
			// the OLE file is removed after every save that had an OLE part
			if (File.Exists(oleFilePath))
			{
				File.Delete(oleFilePath);
			}
			return true;
		}

		public void Init(XPathNavigator node, bool bProcessValueAndLabel)
		{
			// an empty VALUE leaves every slot as it was; otherwise a slot gets a new part when
			// the parser reports a nonzero length for it, and slots with zero length keep any
			// earlier part
			string attrValueFromNode = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
			if (string.IsNullOrEmpty(attrValueFromNode))
			{
				return;
			}
			SketchDataParser sketchDataParser = new SketchDataParser(attrValueFromNode);
			if (sketchDataParser.PictureLength > 0)
			{
				this.m_SketchAreas[0] = new SketchAreaPicture(this);
			}
			if (sketchDataParser.FileLength > 0)
			{
				this.m_SketchAreas[1] = new SketchAreaAttachment(this);
			}
			if (sketchDataParser.OleFileLength > 0)
			{
				this.m_SketchAreas[2] = new SketchAreaOle(this);
			}
			// only the first filled slot reads the node through Init
			ISketchArea sketchArea = this.GetSketchArea();
			if (sketchArea != null)
			{
				sketchArea.Init(node, bProcessValueAndLabel);
			}
			// the attachment beside a picture is read too, as SetValue reads it
			if (this.m_SketchAreas[1] != null && sketchArea != this.m_SketchAreas[1])
			{
				this.m_SketchAreas[1].SetValue(node, false);
			}
		}

		public bool SetValue(XPathNavigator node, bool bInit)
		{
			bool bMoveToCell;
			try
			{
				// only a SHOWSKETCHFIELD node whose FieldId matches this field's ID, both compared
				// ignoring case, is handled; any other node, or an exception while reading it,
				// returns false without changes
				if (string.Compare(node.Name, CommonUtil.SHOWSKETCHFIELD, true) != 0 || string.Compare(node.GetAttribute("FieldId", ""), this.ID, true) != 0)
				{
					bMoveToCell = false;
					return bMoveToCell;
				}
			}
			catch (Exception)
			{
				bMoveToCell = false;
				return bMoveToCell;
			}
			string attrValueFromNode = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
			bMoveToCell = false;
			// an empty VALUE removes all three parts, deleting each existing shape, and returns
			// false
			if (string.IsNullOrEmpty(attrValueFromNode))
			{
				for (int i = 0; i < 3; i++)
				{
					if (this.m_SketchAreas[i] != null)
					{
						this.m_SketchAreas[i].DeleteObject();
					}
					this.m_SketchAreas[i] = null;
				}
				return bMoveToCell;
			}
			SketchDataParser sketchDataParser = new SketchDataParser(attrValueFromNode);
			// the incoming bInit is overwritten: the first part loaded gets true and every later
			// one false, and the OLE part loads only while it is still true, that is when picture
			// and attachment lengths are both zero; e.g. with picture and attachment both present,
			// the picture gets true, the attachment false, and the OLE part is skipped whatever
			// its length
			bInit = true;
			if (sketchDataParser.PictureLength > 0)
			{
				if (this.m_SketchAreas[0] == null)
				{
					this.m_SketchAreas[0] = new SketchAreaPicture(this);
				}
				bMoveToCell = this.m_SketchAreas[0].SetValue(node, bInit);
				bInit = false;
			}
			if (sketchDataParser.FileLength > 0)
			{
				if (this.m_SketchAreas[1] == null)
				{
					this.m_SketchAreas[1] = new SketchAreaAttachment(this);
				}
				bMoveToCell = this.m_SketchAreas[1].SetValue(node, bInit);
				bInit = false;
			}
			if (sketchDataParser.OleFileLength > 0 & bInit)
			{
				if (this.m_SketchAreas[2] == null)
				{
					this.m_SketchAreas[2] = new SketchAreaOle(this);
				}
				bMoveToCell = this.m_SketchAreas[2].SetValue(node, bInit);
			}
			// the result is that of the last part that ran SetValue; slots whose length is zero
			// keep any earlier part
			return bMoveToCell;
		}

		public void ActionSelect()
		{
			ISketchArea sketchArea = this.GetSketchArea();
			if (sketchArea != null)
			{
				sketchArea.ActionSelect();
			}
		}

		public void ActionUnSelect()
		{
			int i = 0;
			try
			{
				// only the first filled slot is unselected; if it throws
				// InvalidOperationException, that slot's reference is dropped without DeleteObject
				// being called on it
				while (i < 3)
				{
					if (this.m_SketchAreas[i] != null)
					{
						this.m_SketchAreas[i].ActionUnSelect();
						break;
					}
					i++;
				}
			}
			catch (InvalidOperationException)
			{
				this.m_SketchAreas[i] = null;
			}
		}

		public bool PerformEdit()
		{
			ISketchArea sketchArea = this.GetSketchArea();
			// false when there are no parts; otherwise the first part's answer, since the second
			// GetSketchArea call finds the same slot
			return sketchArea != null && this.GetSketchArea().PerformEdit();
		}

		/// <summary>
		/// the same as PerformSave(bool) except that the OLE part is saved through its
		/// parameterless PerformSave
		/// </summary>
		public bool PerformSave()
		{
			string pictureFileName = null;
			string pictureFilePath = null;
			string attachmentFileName = null;
			string attachmentFilePath = null;
			string oleFilePath = null;
			if (this.m_SketchAreas[0] != null)
			{
				SketchAreaPicture sketchAreaPicture = (SketchAreaPicture)this.m_SketchAreas[0];
				pictureFileName = sketchAreaPicture.FileName;
				pictureFilePath = sketchAreaPicture.FilePath;
			}
			if (this.m_SketchAreas[1] != null)
			{
				SketchAreaAttachment sketchAreaAttachment = (SketchAreaAttachment)this.m_SketchAreas[1];
				attachmentFileName = sketchAreaAttachment.FileName;
				attachmentFilePath = sketchAreaAttachment.FilePath;
			}
			if (this.m_SketchAreas[2] != null)
			{
				SketchAreaOle sketchAreaOle = (SketchAreaOle)this.m_SketchAreas[2];
				sketchAreaOle.PerformSave();
				oleFilePath = sketchAreaOle.FilePath;
			}
			string param = SketchDataEncoder.Encode(pictureFilePath, pictureFileName, attachmentFilePath, attachmentFileName, oleFilePath);
			StringBuilder request = new StringBuilder();
			request.AppendFormat(CommonUtil.SETSKETCHFIELD_REQUEST, new object[]
			{
				this.TargetId,
				this.PAGE_ID,
				this.ID,
				this.Left.ToString(),
				this.Top.ToString(),
				this.Right.ToString(),
				this.Bottom.ToString(),
				param
			});
			StringBuilder builder = new StringBuilder();
			RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSKETCHFIELD_REQUEST_METHOD, request.ToString(), builder, true);
			if (File.Exists(oleFilePath))
			{
				File.Delete(oleFilePath);
			}
			return true;
		}

		public void SetProperties(PropertyDlgUniformSelection dialog)
		{
			ISketchArea sketchArea = this.GetSketchArea();
			if (sketchArea != null)
			{
				sketchArea.SetProperties(dialog);
			}
		}

		public void CleanBeforeDel()
		{
			// unlike the other calls, this goes to every filled slot, not only the first
			for (int i = 0; i < 3; i++)
			{
				if (this.m_SketchAreas[i] != null)
				{
					this.m_SketchAreas[i].CleanBeforeDel();
				}
			}
		}

		public void UpdateFieldStyle(bool bValue, bool bOption, bool bWM)
		{
			ISketchArea sketchArea = this.GetSketchArea();
			if (sketchArea != null)
			{
				sketchArea.UpdateFieldStyle(bValue, bOption, bWM);
			}
		}

		public string ValueFromRange()
		{
			ISketchArea sketchArea = this.GetSketchArea();
			// an empty string when the field has no parts
			if (sketchArea == null)
			{
				return string.Empty;
			}
			return sketchArea.ValueFromRange();
		}

		public int Left { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }

		public int Top { get; set; }

		public double DRatio
		{
			get
			{
				return this.m_dRatio;
			}
			set
			{
				this.m_dRatio = value;
			}
		}

		/// <summary>
		/// the constructor always overwrites this default with its dRatio argument
		/// </summary>
		private double m_dRatio = 1.0;

		/// <summary>
		/// slot 0 holds the picture, 1 the attachment and 2 the OLE object, and null means that
		/// part is absent; the casts in InsertObject and the save methods rely on these fixed
		/// indices
		/// </summary>
		private ISketchArea[] m_SketchAreas = new ISketchArea[3];
	}
}
