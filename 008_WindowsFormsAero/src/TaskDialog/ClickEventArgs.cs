using System;

namespace WindowsFormsAero.TaskDialog {
	// ButtonClick, RadioButtonClick
	public class ClickEventArgs : EventArgs {

		#region Fields

		/// <summary>
		/// Set from the id of the clicked button or radio button.
		/// </summary>
		private int _id;
		/// <summary>
		/// Defaults to false, so the dialog closes unless a handler sets it.
		/// </summary>
		private bool _preventClose;

		#endregion

		#region Properties

		/// <summary>
		/// クリックした<see cref="CustomButton"/>のIDを取得または設定します。
		/// </summary>
		public int ButtonID {
			get { return this._id; }
			set { this._id = value; }
		}

		/// <summary>
		/// <see cref="CustomButton"/>がクリックされて<see cref="TaskDialog"/>が閉じようとするのを防ぐかどうかを表す値を取得または設定します。
		/// </summary>
		/// <notes>
		/// このプロパティを<b>True</b>に設定すると閉じる動作をキャンセルします。
		/// </notes>
		public bool PreventClosing {
			get { return this._preventClose; }
			set { this._preventClose = value; }
		}

		#endregion
	}
}
