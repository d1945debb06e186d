/*
 * Event data for TaskDialog's Expanding event. It holds the expanded state as one settable flag.
 */
using System;

namespace WindowsFormsAero.TaskDialog {
	public class ExpandEventArgs : EventArgs {

		#region Fields

		private bool _expand;

		#endregion

		#region Properties

		/// <summary>
		/// <see cref="TaskDialog.IsExpanded"/>プロパティと同じ意味を持ちます。
		/// </summary>
		public bool IsExpanded {
			get { return this._expand; }
			set { this._expand = value; }
		}

		#endregion
	}
}
