/*
 * Holds a task dialog's settings as fields behind pass-through properties, and offers methods that
 * act on the dialog while it is open. Every instance action method goes through WhenDecomRun,
 * which runs its lambda only while _watcher is non-null. Calls made while _watcher is null
 * therefore do nothing and raise no error. The static Show overloads chain down, each adding one
 * default, to a single overload that builds a fresh TaskDialog and maps its result to a
 * CommonButtonResult. IsParentWindowLike separately checks a window handle against an expected
 * class name and caption.
 */
using WindowsFormsAero.TaskDialog.Interop;
using System;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace WindowsFormsAero.TaskDialog
{
    public partial class TaskDialog
    {
        #region Fields

        /// <summary>
        /// Caption text, stored as given. Null is accepted, and the shorter static Show overloads
        /// pass null when no title is supplied.
        /// </summary>
        private string _title;
        /// <summary>
        /// Kept apart from _customIcon. Neither setter clears the other field, so both icons can be
        /// set at the same time.
        /// </summary>
        private CommonIcon _commonIcon;
        /// <summary>
        /// The setter keeps the caller's Icon reference as is; it neither copies nor disposes it.
        /// </summary>
        private System.Drawing.Icon _customIcon;
        /// <summary>
        /// Standard buttons as one CommonButton value. The static Show overloads default this to
        /// CommonButton.OK.
        /// </summary>
        private CommonButton _commonButton;
        /// <summary>
        /// The array reference itself is stored, not a copy. Later edits to its elements are
        /// therefore seen through CustomButtons.
        /// </summary>
        private CustomButton[] _customButtons;
        private int _defaultButton;
        /// <summary>
        /// Held the same way as _customButtons. Each CustomButton in it carries its own id.
        /// </summary>
        private CustomButton[] _customRadioButton;
        private int _defaultRadioButton;
        private string _verificationText;
        private string _expandedControlText;
        private string _collapsedControlText;
        private CommonIcon _footerCommonIcon;
        private System.Drawing.Icon _footerCustomIcon;
        /// <summary>
        /// Requested width, stored as an unsigned value, so a negative width cannot be expressed.
        /// </summary>
        private uint _width;
        private string _instruction;
        private string _content;
        private string _expandedInformation;
        private string _footer;
        /// <summary>
        /// Position, minimum and maximum are stored independently of each other. Keeping min &lt;=
        /// pos &lt;= max is up to the caller.
        /// </summary>
        private int _progressBarPos;
        private int _progressBarMin;
        private int _progressBarMax;
        private ProgressBarState _progressBarState;
        private bool _showProgressBar;
        private bool _enableHyperlink;
        private bool _cancellable;
        private bool _useCommandLinks;
        private bool _useCommandLinksNoIcon;
        private bool _expandedFooter;
        private bool _expand;
        private bool _verChecked;
        private bool _callbackTimer;
        private bool _positionRelative;
        private bool _rtl;
        private bool _noDefaultRadio;
        /// <summary>
        /// Like the other flags above, this defaults to false until its setter is used.
        /// </summary>
        private bool _canBeMinimized;

        #endregion

		#region Properties

		/// <summary>
		/// このインスタンスが実際に<see cref="Show()"/>メソッドによって表示されているかどうかを返します。
		/// </summary>
		public bool IsShowing {
			get {
				// Whether the dialog is showing depends on _watcher alone: non-null means open.
				// Every instance action method checks this through WhenDecomRun.
				return (this._watcher != null);
			}
		}

        /// <summary>
        /// TaskDialog上のタイトルを取得または設定します。
        /// </summary>
        public string Title
        {
            get { return this._title; }
            // Stored without any check.
            set { this._title = value; }
        }

        /// <summary>
        /// TaskDialog上のメインアイコンを取得または設定します。
        /// </summary>
        public CommonIcon CommonIcon
        {
            get { return this._commonIcon; }
            set { this._commonIcon = value; }
        }

        /// <summary>
        /// TaskDialog上のメインに表示するカスタムアイコンを取得または設定します。
        /// </summary>
        public System.Drawing.Icon CustomIcon
        {
            get { return this._customIcon; }
            set { this._customIcon = value; }
        }

        /// <summary>
        /// TaskDialog上の表示するシステム定義ボタン群を取得または設定します。
        /// </summary>
        public CommonButton CommonButtons
        {
            get { return this._commonButton; }
            set { this._commonButton = value; }
        }

        /// <summary>
        /// TaskDialog上の表示するカスタムボタン群を取得または設定します。
        /// </summary>
        public CustomButton[] CustomButtons
        {
            get { return this._customButtons; }
            // Assigns the reference; a null array is accepted.
            set { this._customButtons = value; }
        }

        /// <summary>
        /// TaskDialog上のデフォルトに選択されるボタンを取得または設定します。
        /// </summary>
        public int DefaultButton
        {
            get { return this._defaultButton; }
            // No check is made that this matches any button in CommonButtons or CustomButtons.
            set { this._defaultButton = value; }
        }

        /// <summary>
        /// TaskDialog上の表示するカスタムラジオボタン群を取得または設定します。
        /// </summary>
        public CustomButton[] RadioButtons
        {
            get { return this._customRadioButton; }
            set { this._customRadioButton = value; }
        }

        /// <summary>
        /// TaskDialog上のデフォルトの選択されるラジオボタンを取得または設定します。
        /// </summary>
        public int EnabledRadioButton
        {
            get { return this._defaultRadioButton; }
            // Stored even when NoDefaultRadioButton is true; the two properties do not touch each
            // other's fields.
            set { this._defaultRadioButton = value; }
        }

        /// <summary>
        /// TaskDialog上の表示するチェックボックスの文字列を取得または設定します。
        /// </summary>
        public string VerificationText
        {
            get { return this._verificationText; }
            set { this._verificationText = value; }
        }

        /// <summary>
        /// TaskDialog上の表示する詳細表示ボタンが展開された状態での文字列を取得または設定します。
        /// </summary>
        public string ExpandedControlText
        {
            get { return this._expandedControlText; }
            set { this._expandedControlText = value; }
        }

        /// <summary>
        /// TaskDialog上の表示する詳細表示ボタンが折りたたまれた状態での文字列を取得または設定します。
        /// </summary>
        public string CollapsedControlText
        {
            get { return this._collapsedControlText; }
            set { this._collapsedControlText = value; }
        }

        /// <summary>
        /// TaskDialog上のフッターに表示する共通アイコンを取得または設定します。
        /// </summary>
        public CommonIcon FooterCommonIcon
        {
            get { return this._footerCommonIcon; }
            set { this._footerCommonIcon = value; }
        }

        /// <summary>
        /// TaskDialog上のフッターに表示するカスタムアイコンを取得または設定します。
        /// </summary>
        public System.Drawing.Icon FooterCustomIcon
        {
            get { return this._footerCustomIcon; }
            set { this._footerCustomIcon = value; }
        }

        /// <summary>
        /// TaskDialogの要求する幅を取得または設定します。
        /// </summary>
        public uint Width
        {
            get { return this._width; }
            // Any uint is accepted, zero included.
            set { this._width = value; }
        }

        /// <summary>
        /// TaskDialogの主命令文を取得または設定します。
        /// </summary>
        public string Instruction
        {
            get { return this._instruction; }
            set { this._instruction = value; }
        }

        /// <summary>
        /// TaskDialog上の補足的な文字列を取得または設定します。
        /// </summary>
        public string Content
        {
            get { return this._content; }
            set { this._content = value; }
        }

        /// <summary>
        /// TaskDialog上に掲載する隠れた詳細を取得または設定します。
        /// </summary>
        public string ExpandedInformation
        {
            get { return this._expandedInformation; }
            set { this._expandedInformation = value; }
        }

        /// <summary>
        /// TaskDialog上のフッターを取得または設定します。
        /// </summary>
        public string Footer
        {
            get { return this._footer; }
            set { this._footer = value; }
        }

        /// <summary>
        /// TaskDialogのプログレスバーの位置を取得または設定します。
        /// かならず<see cref="ProgressBarMinRange"/><= <see cref="ProgressBarPosition"/> <= <see cref="ProgressBarMaxRange"/> にしてください。
        /// </summary>
        public int ProgressBarPosition
        {
            get { return this._progressBarPos; }
            // Not clamped to the range. For example, with Min 0 and Max 100, setting Position to
            // 150 stores 150 unchanged.
            set { this._progressBarPos = value; }
        }

        /// <summary>
        /// TaskDialogのプログレスバーの最小値を取得または設定します。
        /// かならず<see cref="ProgressBarPosition"/>が取る値以下にしてください。
        /// </summary>
        public int ProgressBarMinRange
        {
            get { return this._progressBarMin; }
            // The setter does not compare the value with the current position or maximum.
            set { this._progressBarMin = value; }
        }

        /// <summary>
        /// TaskDialogのプログレスバーの最大値を取得または設定します。
        /// かならず<see cref="ProgressBarPosition"/>が取る値以上にしてください。
        /// </summary>
        public int ProgressBarMaxRange
        {
            get { return this._progressBarMax; }
            // The setter does not compare the value with the current position or minimum.
            set { this._progressBarMax = value; }
        }

        /// <summary>
        /// TaskDialogのプログレスバーの状態を取得または設定します。
        /// </summary>
        public ProgressBarState ProgressBarState
        {
            get { return this._progressBarState; }
            set { this._progressBarState = value; }
        }

        /// <summary>
        /// プログレスバーを表示するかどうかを取得または設定します。この値を真(True)にしてる限り、バーは更新され表示され続けます。
        /// </summary>
        public bool ShowProgressBar
        {
            get { return this._showProgressBar; }
            set { this._showProgressBar = value; }
        }

        /// <summary>
        /// TaskDialog内のハイパーリンクの文字列を有効にするかどうかを取得または設定します。
        /// </summary>
        public bool EnableHyperlinks
        {
            get { return this._enableHyperlink; }
            set { this._enableHyperlink = value; }
        }

        /// <summary>
        /// TaskDialog上に表示したボタン以外で任意にダイアログを閉じることを許可するかどうかを取得または設定します。
        /// </summary>
        public bool AllowDialogCancellation
        {
            get { return this._cancellable; }
            set { this._cancellable = value; }
        }

        /// <summary>
        /// カスタムボタンを持つ場合、カスタムボタンをアイコン付きのコマンドリンク（Vistaライクでかつ推奨設定）として表示するかどうによって変わる返り値の値を取得または設定します。
        /// <list type="bullet">
        /// <item><b>True:</b>アイコン付きのコマンドリンクとして表示します (Windows Vistaライク)。</item>
        /// <item><b>False:</b>アイコンなしで、ボタンとして表示します (Windows XP ライク)。</item>
        /// </list>
        /// </summary>
        public bool UseCommandLinks
        {
            get { return this._useCommandLinks; }
            set { this._useCommandLinks = value; }
        }

        /// <summary>
        /// カスタムボタンを持つ場合、カスタムボタンをアイコンなしのコマンドリンク（Vistaライクでかつ推奨設定）として表示するかどうによって変わる返り値の値を取得または設定します。
        /// <list type="bullet">
        /// <item><b>True:</b>アイコンなしのコマンドリンクとして表示します (Windows Vistaライク)。</item>
        /// <item><b>False:</b>アイコンなしで、ボタンとして表示します (Windows XP ライク)。</item>
        /// </list>
        /// </summary>
        public bool UseCommandLinksWithoutIcon
        {
            get { return this._useCommandLinksNoIcon; }
            set { this._useCommandLinksNoIcon = value; }
        }

        /// <summary>
        /// 詳細設定欄をダイアログの詳細表示ボタン（Show Details）を使わずあらかじめ<b>Windows Vistaライク</b>（フッター）に展開するかどうかを取得または設定します。
        /// </summary>
        public bool ShowExpandedInfoInFooter
        {
            get { return this._expandedFooter; }
            set { this._expandedFooter = value; }
        }

        /// <summary>
        /// 詳細表示ボタンが展開された状態を事前に設定したりするプロパティです。
        /// 
        /// 最初に生成されるときに、展開または折りたたまれて初期状態を表示するかどうかを指定できます。
        /// </summary>
        public bool IsExpanded
        {
            get { return this._expand; }
            set { this._expand = value; }
        }

        /// <summary>
        /// チェックボックス（Verification Checkbox）の状態を取得または設定します。
        /// </summary>
        public bool IsVerificationChecked
        {
            get { return this._verChecked; }
            set { this._verChecked = value; }
        }

        /// <summary>
        /// Time を経過した時の <see cref="TaskDialog.Tick"/> イベントを通知するかどうかを表します。
        /// 通知を開始した時から、<see cref="IsShowing"/> が<b>False</b> になるまで通知イベントは通知され続けます。
        /// </summary>
        public bool EnableCallbackTimer
        {
            get { return this._callbackTimer; }
            set { this._callbackTimer = value; }
        }

        /// <summary>
        /// 親ウィンドウ中央にダイアログを表示するかどうかを取得または設定します。
        /// </summary>
        public bool PositionRelativeToWindow
        {
            get { return this._positionRelative; }
            set { this._positionRelative = value; }
        }

        /// <summary>
        /// ダイアログの中身を右から左に配置するかどうかを取得または設定します。
        /// </summary>
        public bool RightToLeftLayout
        {
            get { return this._rtl; }
            set { this._rtl = value; }
        }

        /// <summary>
        /// 何も選択されていない初期状態を表示するかどうかを取得または設定します。
        /// この値を<b>True</b>にすると、<see cref="EnabledRadioButton"/> で何を指定しても<b>無視</b>されます。
        /// </summary>
        public bool NoDefaultRadioButton
        {
            get { return this._noDefaultRadio; }
            set { this._noDefaultRadio = value; }
        }

        /// <summary>
        /// ダイアログを最小化可能にするかどうかを取得または設定します。
        /// </summary>
        public bool CanBeMinimized
        {
            get { return this._canBeMinimized; }
            set { this._canBeMinimized = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// クリックされたような応答を返すメソッドです。
        /// </summary>
        /// <param name="buttonId">応答を返したいボタン。</param>
        public void SimulateButtonClick(int buttonId)
        {
            // _watcher.Handle is read inside the lambda. It is therefore dereferenced only after
            // WhenDecomRun has seen _watcher non-null.
            this.WhenDecomRun(() => TaskDialogInterop.ClickButton(this._watcher.Handle, buttonId));
        }

        /// <summary>
        /// クリックされたような応答を返すメソッドです。
        /// </summary>
        /// <param name="buttonId">応答を返したいボタン。</param>
        public void SimulateRadioButtonClick(int buttonId)
        {
            // Same guard as SimulateButtonClick. buttonId is captured and forwarded unchanged to
            // the radio button call.
            this.WhenDecomRun(() => TaskDialogInterop.ClickRadioButton(this._watcher.Handle, buttonId));
        }

        /// <summary>
        /// クリックされたような応答を返すメソッドです。
        /// </summary>
        /// <param name="isChecked">チェックボックスに設定する状態。</param>
        /// <param name="hasKeyboardFocus">チェックボックスにキーボードフォーカスを与えるかどうか。</param>
        public void SimulateVerificationClick(bool isChecked, bool hasKeyboardFocus)
        {
            // Both flags are captured and passed through unchanged; nothing in this class updates
            // _verChecked here.
            this.WhenDecomRun(() => TaskDialogInterop.ClickVerification(this._watcher.Handle, isChecked, hasKeyboardFocus));
        }

        /// <summary>
        /// ボタンクリックできるかどうかを有効にするメソッドです。
        /// </summary>
        /// <param name="buttonId">有効にしたいボタン。</param>
        /// <param name="isEnabled"><b>True</b>にした場合は有効に、<b>False</b>の場合は無効になります。</param>
        public void EnableButton(int buttonId, bool isEnabled)
        {
            // A no-op while not showing. Enabling or disabling is not recorded in any field of
            // this class.
            this.WhenDecomRun(() => TaskDialogInterop.EnableButton(this._watcher.Handle, buttonId, isEnabled));
        }

        /// <summary>
        /// ボタンクリックできるかどうかを有効にするメソッドです。
        /// </summary>
        /// <param name="buttonId">有効にしたいボタン。</param>
        /// <param name="isEnabled"><b>True</b>にした場合は有効に、<b>False</b>の場合は無効になります。</param>
        public void EnableRadioButton(int buttonId, bool isEnabled)
        {
            // Same pattern as EnableButton, but aimed at radio buttons.
            this.WhenDecomRun(() => TaskDialogInterop.EnableRadioButton(this._watcher.Handle, buttonId, isEnabled));
        }

        /// <summary>
        /// <b>TaskDialog</b>を<b>別の</b><see cref="TaskDialog"/>内容に変更するメソッドです。
        /// </summary>
        /// <param name="nextDialog">次に表示するダイアログ。</param>
        public void Navigate(TaskDialog nextDialog)
        {
            // This assignment happens before the showing check. _nextDialog is updated even when
            // the dialog is not open, and a null argument is stored without error.
            this._nextDialog = nextDialog;

            // nextDialog.CreateStruct() runs only inside the lambda, so the struct is built only
            // while this dialog is showing. It is applied to this dialog's handle before the
            // watcher is aborted below.
            this.WhenDecomRun(() => TaskDialogInterop.ApplyStructToTaskDialog(this._watcher.Handle, nextDialog.CreateStruct()));

            // Skipped, like the native call, while the dialog is not showing.
            this._watcher?.Abort();
        }


        /// <summary>
        /// 指定したボタンにシールドマークを表示するかどうかを切り替えます。
        /// </summary>
        /// <param name="buttonId">指定するボタン。</param>
        /// <param name="requiresElevation"><b>True</b>にすると表示し、<b>False</b>にすると表示しません。</param>
        public void SetShieldButton(int buttonId, bool requiresElevation)
        {
            // Forwards buttonId and the flag only while showing; no field of this class records
            // the shield state.
            this.WhenDecomRun(() => TaskDialogInterop.SetShieldButton(this._watcher.Handle, buttonId, requiresElevation));
        }

        /// <summary>
        /// TaskDialog上のProgressBarがMarqueeスタイルに該当するかどうかを切り替えます。
        /// </summary>
        /// <param name="enabled"><b>True</b>にすると表示し、<b>False</b>にすると表示しません。</param>
        public void SetMarqueeProgressBar(bool enabled)
        {
            // Passes a speed of 0. The two-argument overload below lets the caller choose the
            // speed.
            this.WhenDecomRun(() => TaskDialogInterop.SetProgressBarMarquee(this._watcher.Handle, enabled, 0));
        }

        /// <summary>
        /// TaskDialog上のProgressBarがMarqueeスタイルに該当するかどうかを切り替えます。
        /// </summary>
        /// <param name="enabled"><b>True</b>にすると表示し、<b>False</b>にすると表示しません。</param>
        /// <param name="speed">Marqueeスタイルのアニメーションの速さ。</param>
        public void SetMarqueeProgressBar(bool enabled, int speed)
        {
            // speed is forwarded without any range check.
            this.WhenDecomRun(() => TaskDialogInterop.SetProgressBarMarquee(this._watcher.Handle, enabled, speed));
        }

        /// <summary>
        /// ダイアログを表示します。
        /// </summary>
        /// <returns>ダイアログが閉じられた時の結果。</returns>
        public TaskDialogResult Show()
        {
            // IntPtr.Zero means no owner window is passed on.
            return this.Show(IntPtr.Zero);
        }

        /// <summary>
        /// 指定したフォームを親としてダイアログを表示します。
        /// </summary>
        /// <param name="owner">親となるフォーム。</param>
        /// <returns>ダイアログが閉じられた時の結果。</returns>
        public TaskDialogResult Show(System.Windows.Forms.Form owner)
        {
            // A null owner falls back to IntPtr.Zero, the same as Show(). Reading Form.Handle
            // creates the form's window handle if it does not exist yet.
            return this.Show(owner != null ? owner.Handle : IntPtr.Zero);
        }

        /// <summary>
        /// 主命令文だけを持つダイアログを表示します。
        /// </summary>
        /// <param name="instruction">主命令文。</param>
        /// <returns>クリックされたシステム定義ボタン。</returns>
        public static CommonButtonResult Show(string instruction)
        {
            // Adds a null title and passes the call on.
            return Show(instruction, null);
        }

        /// <summary>
        /// 主命令文とタイトルを持つダイアログを表示します。
        /// </summary>
        /// <param name="instruction">主命令文。</param>
        /// <param name="title">タイトル。</param>
        /// <returns>クリックされたシステム定義ボタン。</returns>
        public static CommonButtonResult Show(string instruction, string title)
        {
            // Adds null content and passes the call on.
            return Show(instruction, title, null);
        }

        /// <summary>
        /// 主命令文、タイトル及び補足的な文字列を持つダイアログを表示します。
        /// </summary>
        /// <param name="instruction">主命令文。</param>
        /// <param name="title">タイトル。</param>
        /// <param name="content">補足的な文字列。</param>
        /// <returns>クリックされたシステム定義ボタン。</returns>
        public static CommonButtonResult Show(string instruction, string title, string content)
        {
            // Adds CommonButton.OK as the buttons and passes the call on.
            return Show(instruction, title, content, CommonButton.OK);
        }

        /// <summary>
        /// 主命令文、タイトル、補足的な文字列及びシステム定義ボタン群を持つダイアログを表示します。
        /// </summary>
        /// <param name="instruction">主命令文。</param>
        /// <param name="title">タイトル。</param>
        /// <param name="content">補足的な文字列。</param>
        /// <param name="buttons">表示するシステム定義ボタン群。</param>
        /// <returns>クリックされたシステム定義ボタン。</returns>
        public static CommonButtonResult Show(string instruction, string title, string content, CommonButton buttons)
        {
            // Adds CommonIcon.None as the icon and reaches the overload that does the work.
            return Show(instruction, title, content, buttons, CommonIcon.None);
        }

        /// <summary>
        /// 主命令文、タイトル、補足的な文字列、システム定義ボタン群及びアイコンを持つダイアログを表示します。
        /// </summary>
        /// <param name="instruction">主命令文。</param>
        /// <param name="title">タイトル。</param>
        /// <param name="content">補足的な文字列。</param>
        /// <param name="buttons">表示するシステム定義ボタン群。</param>
        /// <param name="icon">表示するメインアイコン。</param>
        /// <returns>クリックされたシステム定義ボタン。</returns>
        public static CommonButtonResult Show(string instruction, string title, string content, CommonButton buttons, CommonIcon icon)
        {
            // A new instance is made on each call, so nothing carries over between calls. Every
            // setting not listed here keeps its default value, such as false, zero or null.
            var dialog = new TaskDialog()
            {
                Instruction = instruction,
                Title = title,
                Content = content,
                CommonButtons = buttons,
                CommonIcon = icon
            };

            // Only the common-button part of the result is returned; RadioID, the checkbox state
            // and a custom ButtonID are dropped.
            return dialog.Show().CommonButton;
        }

        #endregion

        #region Events

        /// <summary>
        /// <see cref="TaskDialog"/>のダイアログが作成されたイベント。
        /// </summary>
        public event EventHandler Created;

        /// <summary>
        /// ボタンがクリックされるたびにクリックされたボタンを通知するイベント。
        /// </summary>
        public event EventHandler<ClickEventArgs> ButtonClick;

        /// <summary>
        /// ハイパーリンクを有効にしたときにハイパーリンクがクリックされると通知するイベント。
        /// </summary>
        public event EventHandler<HyperlinkEventArgs> HyperlinkClick;

        /// <summary>
        /// ダイアログが変更されたことを通知するイベント。
        /// </summary>
        public event EventHandler Navigating;

        /// <summary>
        /// ダイアログの経過時間を通知するイベント。
        /// </summary>
        public event EventHandler<TimerEventArgs> Tick;

        /// <summary>
        /// <see cref="TaskDialog"/>のダイアログが消えたと通知するイベント。
        /// </summary>
        public event EventHandler Destroyed;

        /// <summary>
        /// ラジオボタンがクリックされるたびにクリックされたボタンを通知するイベント。
        /// </summary>
        public event EventHandler<ClickEventArgs> RadioButtonClick;

        /// <summary>
        /// ウィンドウのプロシージャ開始前のイベント。
        /// </summary>
        public event EventHandler Constructed;

        /// <summary>
        /// チェックボックスのオンオフの切り替えを通知するイベント。
        /// </summary>
        public event EventHandler<CheckEventArgs> VerificationClick; 

        /// <summary>
        /// TaskDialog上のデフォルトのヘルプのテキストが押された時のイベント。
        /// </summary>
        public event EventHandler Help;

        /// <summary>
        /// 詳細表示ボタンが展開または折りたたまれたことを通知するイベント。
        /// </summary>
        public event EventHandler<ExpandEventArgs> Expanding;

        #endregion

        /// <summary>
        /// 指定したウィンドウがある型のウィンドウにつけられているかどうかの真偽値を返します。
        /// </summary>
        /// <param name="hWnd">調べるハンドル。</param>
        /// <param name="caption">期待するウィンドウのキャプション。</param>
        /// <param name="className">期待するウィンドウのクラス名。</param>
        /// <returns>引数<paramref name="hWnd"/>の要件が<paramref name="caption"/>と<paramref name="className"/>の存在を具備していれば<b>True</b>、していなければ<b>False</b>。</returns>
        protected static bool IsParentWindowLike(IntPtr hWnd, string caption, string className)
        {
            // The struct starts zeroed. Its size field is filled with the marshalled size of WInfo
            // before GetWindowInfo receives it by ref.
            WindowWrapper.User32.WInfo info = new WindowWrapper.User32.WInfo();
            info.size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(WindowWrapper.User32.WInfo));
            // The call's return value is ignored. ChecksStructureMagic below decides whether info
            // is usable.
            WindowWrapper.User32.GetWindowInfo(hWnd, ref info);
            
            // windowClass and windowText are dereferenced below, so these helpers must never return null.
            var windowClass = WindowWrapper.User32.GetWindowClassName(hWnd);
            var windowText = WindowWrapper.User32.GetWindowText(hWnd);

            // All three checks must pass, and evaluation stops at the first failure. Comparisons
            // are ordinal and ignore case, so a className of "button" matches a window class
            // "BUTTON". A null caption or className makes the result false.
            return info.ChecksStructureMagic()
                && windowClass.Equals(className, StringComparison.OrdinalIgnoreCase)
                && windowText.Equals(caption, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ダイアログが表示されている場合にのみコードを実行するメソッドです。
        /// </summary>
        /// <param name="action">実行するコード。</param>
        protected void WhenDecomRun(Action action)
        {
            // The action runs at most once, synchronously on the calling thread, and any exception
            // it throws reaches the caller.
            if (this.IsShowing) action.Invoke();
        }
    }
}
