/*
 * Event data for TaskDialog's Tick event. It holds a long elapsed count plus a ResetCount flag
 * that a handler can set; both are stored without checks.
 */
using System;

namespace WindowsFormsAero.TaskDialog {
	public class TimerEventArgs : EventArgs {

		#region Fields

		private long _tick;
		private bool _reset;

		#endregion

		#region Properties

		/// <summary>
		/// <see cref="TaskDialog"/>を初めて開始してからの経過時間を取得または設定します。
		/// 単位は1/1000秒です。
		/// </summary>
		public long Ticks {
			get { return this._tick; }
			set { this._tick = value; }
		}

		/// <summary>
		/// <see cref="TaskDialog"/>を初めて開始してからの経過時間をリセットするかどうかの値を取得または設定します。
		/// </summary>
		public bool ResetCount {
			get { return this._reset; }
			set { this._reset = value; }
		}

		#endregion
	}
}
