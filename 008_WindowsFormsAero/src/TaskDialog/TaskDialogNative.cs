/*
 * Shows a TaskDialog and turns native notifications into events. Show builds the native config
 * with CreateStruct, runs TaskDialogIndirect, and releases native memory on every path. While the
 * dialog runs, OnNotification raises events and maps handler choices to return codes. A handler
 * exception is stored and rethrown by Show once the dialog has closed. _watcher marks that this
 * instance's page is showing, and while it is set the progress bar settings are sent to the window
 * after every notification.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using WindowsFormsAero.TaskDialog.Interop;

namespace WindowsFormsAero.TaskDialog
{
    public partial class TaskDialog
    {
        /// <summary>
        /// Return codes for the callback; S_FALSE tells the dialog to keep open or to reset its
        /// timer.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// An exception thrown by an event handler inside the native callback; Show rethrows it
        /// once TaskDialogIndirect has returned.
        /// </summary>
        [ThreadStatic]
        private static ExceptionDispatchInfo _handlerError;

        /// <summary>
        /// Set while this instance's page is the one shown.
        /// </summary>
        private Watcher _watcher;
        /// <summary>
        /// The page navigated to; held so that it, and its callback, live as long as the dialog.
        /// </summary>
        private TaskDialog _nextDialog;
        /// <summary>
        /// Cached so every config carries the same delegate, kept alive by this field while native
        /// code holds its pointer.
        /// </summary>
        private TaskDialogCallback _callback;

        private sealed class Watcher
        {
            private readonly TaskDialog _owner;

            /// <summary>
            /// Handle is the window the dialog's messages are sent to.
            /// </summary>
            public Watcher(TaskDialog owner, IntPtr handle)
            {
                this._owner = owner;
                this.Handle = handle;
            }

            public IntPtr Handle { get; }

            /// <summary>
            /// The dialog now shows another page: its owner no longer counts as showing.
            /// </summary>
            public void Abort()
            {
                // The identity check stops a stale watcher from clearing a newer one.
                if (this._owner._watcher == this) this._owner._watcher = null;
            }
        }

        /// <summary>
        /// 指定したウィンドウを親としてダイアログを表示します。
        /// </summary>
        /// <param name="owner">親となるウィンドウのハンドル。</param>
        /// <returns>ダイアログが閉じられた時の結果。</returns>
        public TaskDialogResult Show(IntPtr owner)
        {
            var config = this.CreateStruct();
            config.hwndParent = owner;
            try
            {
                // Blocks while the dialog runs; OnNotification is called back during this call.
                int hr = TaskDialogInterop.TaskDialogIndirect(ref config, out int button, out int radio, out bool verified);
                // Cleared before rethrowing so a later Show on this thread does not find an old
                // error. A handler's exception wins over the E_FAIL result it caused.
                var error = _handlerError;
                _handlerError = null;
                error?.Throw();
                // Throws for a failing HRESULT; S_OK passes through.
                Marshal.ThrowExceptionForHR(hr);
                return new TaskDialogResult { ButtonID = button, RadioID = radio, IsVerificationChecked = verified };
            }
            finally
            {
                // Runs even when an exception escapes, so the button arrays never outlive the
                // dialog.
                config.Free();
                this._watcher = null;
                this._nextDialog = null;
            }
        }

        private TaskDialogConfig CreateStruct()
        {
            // One flag per setting, all combined into dwFlags.
            var flags = (this._enableHyperlink ? TaskDialogFlags.EnableHyperlinks : 0)
                | (this._customIcon != null ? TaskDialogFlags.UseHIconMain : 0)
                | (this._footerCustomIcon != null ? TaskDialogFlags.UseHIconFooter : 0)
                | (this._cancellable ? TaskDialogFlags.AllowDialogCancellation : 0)
                | (this._useCommandLinks ? TaskDialogFlags.UseCommandLinks : 0)
                | (this._useCommandLinksNoIcon ? TaskDialogFlags.UseCommandLinksNoIcon : 0)
                | (this._expandedFooter ? TaskDialogFlags.ExpandFooterArea : 0)
                | (this._expand ? TaskDialogFlags.ExpandedByDefault : 0)
                | (this._verChecked ? TaskDialogFlags.VerificationFlagChecked : 0)
                | (this._showProgressBar ? TaskDialogFlags.ShowProgressBar : 0)
                | (this._callbackTimer ? TaskDialogFlags.CallbackTimer : 0)
                | (this._positionRelative ? TaskDialogFlags.PositionRelativeToWindow : 0)
                | (this._rtl ? TaskDialogFlags.RtlLayout : 0)
                | (this._noDefaultRadio ? TaskDialogFlags.NoDefaultRadioButton : 0)
                | (this._canBeMinimized ? TaskDialogFlags.CanBeMinimized : 0);

            return new TaskDialogConfig
            {
                cbSize = (uint)Marshal.SizeOf(typeof(TaskDialogConfig)),
                dwFlags = flags,
                dwCommonButtons = this._commonButton,
                pszWindowTitle = this._title,
                hMainIcon = this._customIcon != null ? this._customIcon.Handle : (IntPtr)(int)this._commonIcon,
                pszMainInstruction = this._instruction,
                pszContent = this._content,
                cButtons = (uint)(this._customButtons?.Length ?? 0),
                pButtons = TaskDialogConfig.AllocButtons(this._customButtons),
                nDefaultButton = this._defaultButton,
                cRadioButtons = (uint)(this._customRadioButton?.Length ?? 0),
                pRadioButtons = TaskDialogConfig.AllocButtons(this._customRadioButton),
                nDefaultRadioButton = this._defaultRadioButton,
                pszVerificationText = this._verificationText,
                pszExpandedInformation = this._expandedInformation,
                pszExpandedControlText = this._expandedControlText,
                pszCollapsedControlText = this._collapsedControlText,
                hFooterIcon = this._footerCustomIcon != null ? this._footerCustomIcon.Handle : (IntPtr)(int)this._footerCommonIcon,
                pszFooter = this._footer,
                pfCallback = this._callback ?? (this._callback = this.OnNotification),
                cxWidth = this._width
            };
        }

        /// <summary>
        /// Every exit runs the finally, which sends the current progress bar settings while this
        /// page is showing.
        /// </summary>
        private int OnNotification(IntPtr hwnd, TaskDialogNotification msg, IntPtr wParam, IntPtr lParam, IntPtr refData)
        {
            try
            {
                switch (msg)
                {
                    case TaskDialogNotification.DialogConstructed:
                        // The first notification that carries the window handle: the page counts
                        // as showing from here, and the initial bar settings are applied before
                        // Constructed handlers run.
                        this._watcher = new Watcher(this, hwnd);
                        if (this._showProgressBar)
                            TaskDialogInterop.SetProgressBar(hwnd, this._progressBarMin, this._progressBarMax, this._progressBarPos, this._progressBarState);
                        this.Constructed?.Invoke(this, EventArgs.Empty);
                        break;
                    case TaskDialogNotification.Created:
                        this.Created?.Invoke(this, EventArgs.Empty);
                        break;
                    case TaskDialogNotification.Navigated:
                        // Raised on the instance whose callback the newly shown page's config
                        // carries.
                        this.Navigating?.Invoke(this, EventArgs.Empty);
                        break;
                    case TaskDialogNotification.ButtonClicked:
                        var click = new ClickEventArgs { ButtonID = (int)wParam };
                        this.ButtonClick?.Invoke(this, click);
                        // A handler that sets PreventClosing keeps the dialog open after the
                        // click.
                        return click.PreventClosing ? S_FALSE : S_OK;
                    case TaskDialogNotification.RadioButtonClicked:
                        this.RadioButtonClick?.Invoke(this, new ClickEventArgs { ButtonID = (int)wParam });
                        break;
                    case TaskDialogNotification.HyperlinkClicked:
                        // lParam points to the UTF-16 text of the clicked link.
                        this.HyperlinkClick?.Invoke(this, new HyperlinkEventArgs { Url = Marshal.PtrToStringUni(lParam) });
                        break;
                    case TaskDialogNotification.Timer:
                        var tick = new TimerEventArgs { Ticks = (long)wParam };
                        this.Tick?.Invoke(this, tick);
                        // ResetCount returns S_FALSE, which restarts the timer count.
                        return tick.ResetCount ? S_FALSE : S_OK;
                    case TaskDialogNotification.VerificationClicked:
                        this.VerificationClick?.Invoke(this, new CheckEventArgs { IsChecked = wParam != IntPtr.Zero });
                        break;
                    case TaskDialogNotification.Help:
                        this.Help?.Invoke(this, EventArgs.Empty);
                        break;
                    case TaskDialogNotification.ExpandoButtonClicked:
                        this.Expanding?.Invoke(this, new ExpandEventArgs { IsExpanded = wParam != IntPtr.Zero });
                        break;
                    case TaskDialogNotification.Destroyed:
                        // Cleared before the handlers so the finally sends nothing to a window
                        // being destroyed.
                        this._watcher = null;
                        this.Destroyed?.Invoke(this, EventArgs.Empty);
                        break;
                }
                return S_OK;
            }
            catch (Exception e)
            {
                // The exception cannot cross the native frame, so it is stored for Show and E_FAIL
                // is returned instead.
                _handlerError = ExceptionDispatchInfo.Capture(e);
                return E_FAIL;
            }
            finally
            {
                // Whatever a handler set reaches the bar of the page still shown.
                if (this._showProgressBar && this._watcher != null)
                    TaskDialogInterop.SetProgressBar(hwnd, this._progressBarMin, this._progressBarMax, this._progressBarPos, this._progressBarState);
            }
        }
    }
}
