/*
 * Carries the outcome of a closed dialog: the clicked button id, the selected radio id and the
 * checkbox state, each a plain settable value. CommonButton reinterprets ButtonID against
 * TaskDialogButtons.CUSTOM_BUTTON_START, so callers can tell a standard button from a custom one.
 */
using WindowsFormsAero.TaskDialog.Interop;

namespace WindowsFormsAero.TaskDialog {
    public class TaskDialogResult {

        #region Fields

        private int _id;
        private int _radioId;
        private bool _verChecked;

        #endregion

        #region Properties

        /// <summary>
        /// <see cref="TaskDialog.Show()"/> メソッドで指定したダイアログが閉じられる際にクリックした
        /// <see cref="CustomButton"/>のIDを取得または設定します。
        /// </summary>
        public int ButtonID {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// <see cref="TaskDialog.Show()"/> メソッドで指定したダイアログが閉じられる際に選択していた
        /// <see cref="CustomButton"/>のIDを取得または設定します。
        /// </summary>
        public int RadioID {
            get { return this._radioId; }
            set { this._radioId = value; }
        }

        /// <summary>
        /// <see cref="TaskDialog.Show()"/> メソッドで指定したダイアログが閉じられる際にチェックボックスが選択されていたかどうかを取得または設定します。
        /// </summary>
        public bool IsVerificationChecked {
            get { return this._verChecked; }
            set { this._verChecked = value; }
        }

        /// <summary>
        /// システム定義ボタンのうちクリックされたボタンを取得します。ただし、<see cref="CommonButtonResult.None"/>を返す場合は<see cref="ButtonID"/>プロパティを参照する必要があります。
        /// </summary>
        public CommonButtonResult CommonButton {
            // An id below CUSTOM_BUTTON_START is cast straight to CommonButtonResult. An id at or
            // above it, such as that of a CustomButton created with exactly that id, yields None,
            // and ButtonID must be read instead.
            get { return (this._id < TaskDialogButtons.CUSTOM_BUTTON_START) ? (CommonButtonResult)this._id : CommonButtonResult.None; }
        }

        #endregion
    }
}
