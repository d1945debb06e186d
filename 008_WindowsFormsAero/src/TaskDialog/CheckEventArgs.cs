/*
 * Event data for TaskDialog's VerificationClick event. It carries the checkbox state in one
 * settable flag.
 */
using System;

namespace WindowsFormsAero.TaskDialog {
	public class CheckEventArgs : EventArgs {

		#region Fields

		private bool _checked;

		#endregion

		#region Properties

		/// <summary>
		/// チェックの状態を取得または設定します。<b>True</b>の場合はチェックが設定、<b>False</b>の場合はチェックが解除を意味します。
		/// </summary>
		public bool IsChecked {
			get { return this._checked; }
			set { this._checked = value; }
		}

		#endregion
	}
}
