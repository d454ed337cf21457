/*
 * Customises Excel's sheet-tab (Ply) menu. It removes two built-in entries and any controls with
 * its own page captions, adds insert, move and delete page commands, and enables them from the
 * current datasheet's state.
 */
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace LorriNor.ContextMenus
{
	internal class WorksheetBarMenu : RightClickMenu
	{
		public static void Init() { CreateMenu<WorksheetBarMenu>(); }

		/// <summary>
		/// The ampersand is part of the built-in captions, so the match must include it exactly.
		/// </summary>
		private static readonly string[] _buttonsToRemove = new string[5]
		{
			"&Select All Sheets",
			"&Unprotect Sheet",
			"Insert Page",
			"Move Page",
			"Delete Page"
		};

		private static CommandBarButton _movePageButton;

		private static CommandBarButton _insertPageButton;

		private static CommandBarButton _deletePageButton;

		protected override CommandBar GetMenu()
		{
			return Facade.Application.CommandBars["Ply"];
		}

		protected override void AddButtons()
		{
			_insertPageButton = AddCustomButton("Insert Page", Facade.InsertPage, beginGroup: true);
			_movePageButton = AddCustomButton("Move Page", Facade.MovePage);
			_deletePageButton = AddCustomButton("Delete Page", Facade.DeletePage);
		}

		protected override void SetButtonStatus()
		{
			Datasheet datasheet = Facade.getCurrentDatasheet();
			// Example: a current datasheet in a one-sheet workbook enables Insert Page but
			// disables Move and Delete, since both need a second worksheet.
			bool canMoveOrDelete = Facade.Application.ActiveWorkbook.Worksheets.Count > 1 && datasheet != null && datasheet.STATUS == DatasheetStatus.CURRENT;
			_insertPageButton.Enabled = datasheet != null && datasheet.STATUS == DatasheetStatus.CURRENT;
			_movePageButton.Enabled = canMoveOrDelete;
			_deletePageButton.Enabled = canMoveOrDelete;
		}

		protected override bool ShouldRemove(CommandBarControl control)
		{
			return _buttonsToRemove.Contains(control.Caption);
		}
	}
}
