/*
 * Event data for TaskDialog's HyperlinkClick event. It stores the link's URL string as given, null
 * included.
 */
using System;

namespace WindowsFormsAero.TaskDialog {
	public class HyperlinkEventArgs : EventArgs {

		#region Fields

		private string _url;

		#endregion

		#region Properties

		/// <summary>
		/// クリックした<see cref="TaskDialog"/>内のハイパーリンクのURLを取得または設定します。
		/// </summary>
		public string Url {
			get { return this._url; }
			set { this._url = value; }
		}

		#endregion
	}
}
