/*
 * Base class for context-menu customisers. CreateMenu builds one instance per subclass, runs its
 * fixed setup sequence and stores it in a type-keyed registry, so UpdateButtonStatus can later
 * refresh that instance's buttons.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace LorriNor.ContextMenus
{
	internal abstract partial class RightClickMenu
	{
		protected CommandBar ContextMenu;

		protected static Dictionary<Type, RightClickMenu> References = new Dictionary<Type, RightClickMenu>();

		public static T CreateMenu<T>() where T : RightClickMenu
		{
			T menu = Activator.CreateInstance<T>();
			menu.Initialize();
			References[typeof(T)] = menu;
			return menu;
		}

		/// <summary>
		/// Throws KeyNotFoundException if CreateMenu&lt;T&gt; has not run first.
		/// </summary>
		public static void UpdateButtonStatus<T>() where T : RightClickMenu
		{
			References[typeof(T)].SetButtonStatus();
		}

		protected abstract CommandBar GetMenu();

		protected abstract void AddButtons();

		protected abstract void SetButtonStatus();

		protected abstract bool ShouldRemove(CommandBarControl control);

		/// <summary>
		/// SetButtonStatus comes last because it reads the button fields that AddButtons assigns.
		/// </summary>
		protected virtual void Initialize()
		{
			ContextMenu = GetMenu();
			ContextMenu.Reset();
			RemoveButtons();
			AddButtons();
			SetButtonStatus();
		}

		private void RemoveButtons()
		{
			foreach (CommandBarControl control in ContextMenu.Controls)
			{
				// A failing delete is swallowed so the remaining controls are still checked.
				try
				{
					if (ShouldRemove(control))
					{
						control.Delete();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		protected static DatasheetFacade Facade => DatasheetFacade.GetInstance();
	}
}
