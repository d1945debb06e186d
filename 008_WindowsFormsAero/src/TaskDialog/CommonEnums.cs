/*
 * Public task dialog values that are cast straight into native fields or compared with native
 * results. Each number must equal its native counterpart, or the dialog gets the wrong icon,
 * buttons or state.
 */
using System;

namespace WindowsFormsAero.TaskDialog
{
    /// <summary>
    /// TaskDialogに表示するシステム定義アイコン。値はcomctl32のTD_*_ICONリソースIDです。
    /// </summary>
    public enum CommonIcon
    {
        None = 0,
        Warning = 0xFFFF,
        Error = 0xFFFE,
        Information = 0xFFFD,
        Shield = 0xFFFC
    }

    /// <summary>
    /// TaskDialogに表示するシステム定義ボタン群 (TDCBF_*)。
    /// </summary>
    [Flags]
    public enum CommonButton
    {
        /// <summary>
        /// Flags, so buttons combine with | and travel as one dwCommonButtons value.
        /// </summary>
        None = 0,
        OK = 0x01,
        Yes = 0x02,
        No = 0x04,
        Cancel = 0x08,
        Retry = 0x10,
        Close = 0x20
    }

    /// <summary>
    /// クリックされたシステム定義ボタン (ID*)。
    /// </summary>
    public enum CommonButtonResult
    {
        /// <summary>
        /// ButtonID values below 1000 compare against these values; custom buttons use higher ids.
        /// </summary>
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        Close = 8
    }

    /// <summary>
    /// プログレスバーの状態 (PBST_*)。
    /// </summary>
    public enum ProgressBarState
    {
        /// <summary>
        /// Sent as the wParam of the progress bar state message.
        /// </summary>
        Normal = 1,
        Error = 2,
        Paused = 3
    }
}
