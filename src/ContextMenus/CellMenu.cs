/*
 * Customises Excel's cell right-click menu. It first removes any controls that carry this class's
 * own captions. It then adds field-properties, copy, paste and sketch-save buttons wired to facade
 * handlers, and refreshes their state through the facade's status checks.
 */
using Microsoft.Office.Core;
using System;
using System.Linq;

namespace LorriNor.ContextMenus
{
	internal class CellMenu : RightClickMenu
	{
		public static void Init() { CreateMenu<CellMenu>(); }

		/// <summary>
		/// Holds exactly the captions that AddButtons uses, so controls with these captions still
		/// on the bar after Reset are deleted before the new ones are added.
		/// </summary>
		private static readonly string[] _buttonsToRemove = new string[4] { "Field Properties", "Copy Value", "Paste Value", "Save Sketch" };

		private static CommandBarButton _copyButton;

		private static CommandBarButton _pasteButton;

		private static CommandBarButton _saveSketchButton;

		private static CommandBarButton _fieldPropertiesButton;

		protected override CommandBar GetMenu()
		{
			return Facade.Application.CommandBars["Cell"];
		}

		protected override void AddButtons()
		{
			_fieldPropertiesButton = AddCustomButton("Field Properties", Facade.Properties, beginGroup: true);
			_copyButton = AddCustomButton("Copy Value", delegate
			{
				Facade.KBCopyValueEventHandler();
			}, beginGroup: true);
			_pasteButton = AddCustomButton("Paste Value", delegate
			{
				Facade.KBPasteValueEventHandler();
			});
			_saveSketchButton = AddCustomButton("Save Sketch", Facade.SaveChangesOfOLEObjectToWorkspace, beginGroup: true);
		}

		/// <summary>
		/// Copy is not touched here. Only paste is enabled or disabled, while the sketch and
		/// field-properties buttons are shown or hidden instead.
		/// </summary>
		protected override void SetButtonStatus()
		{
			_pasteButton.Enabled = Facade.PasteValueMenuStatus();
			_saveSketchButton.Visible = Facade.SketchStatus();
			_fieldPropertiesButton.Visible = Facade.FieldPropertiesStatus();
		}

		protected override bool ShouldRemove(CommandBarControl control)
		{
			return _buttonsToRemove.Contains(control.Caption);
		}
	}
}
