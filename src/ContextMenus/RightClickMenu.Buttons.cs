using System;
using System.Reflection;
using Microsoft.Office.Core;

namespace LorriNor.ContextMenus
{
	internal abstract partial class RightClickMenu
	{
		/// <summary>Adds a button to the context menu that runs onClick when it is clicked.</summary>
		protected CommandBarButton AddCustomButton(string caption, Action onClick, bool beginGroup = false)
		{
			// The last argument makes the button temporary, so Excel does not keep it in the menu
			// once closed.
			CommandBarButton button = (CommandBarButton)ContextMenu.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
			button.Caption = caption;
			button.BeginGroup = beginGroup;
			// Tag is unique per menu type and caption.
			button.Tag = "LorriNor." + GetType().Name + "." + caption;
			// cancelDefault is left untouched.
			button.Click += delegate (CommandBarButton ctrl, ref bool cancelDefault) { onClick(); };
			return button;
		}
	}
}
