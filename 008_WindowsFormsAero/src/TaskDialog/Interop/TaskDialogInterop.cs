/*
 * Native task dialog interop. TaskDialogConfig mirrors the native configuration struct;
 * AllocButtons copies button arrays into unmanaged memory, and Free releases them.
 * TaskDialogIndirect shows the dialog and blocks until it closes. Meanwhile the wrapper methods
 * send messages to the dialog window; the hwnd they take is the one passed to the callback.
 * ApplyStructToTaskDialog marshals a whole new config for navigation.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsFormsAero.TaskDialog.Interop
{
    /// <summary>
    /// PFTASKDIALOGCALLBACK: comctl32 calls it with the TDN_* notifications.
    /// </summary>
    internal delegate int TaskDialogCallback(IntPtr hwnd, TaskDialogNotification msg, IntPtr wParam, IntPtr lParam, IntPtr refData);

    internal static class TaskDialogButtons
    {
        /// <summary>
        /// Ids below this value are the common buttons' results (IDOK ... IDCLOSE).
        /// </summary>
        public const int CUSTOM_BUTTON_START = 1000;
    }

    /// <summary>
    /// Combined bit by bit into dwFlags from the dialog's settings.
    /// </summary>
    [Flags]
    internal enum TaskDialogFlags
    {
        EnableHyperlinks = 0x0001,
        UseHIconMain = 0x0002,
        UseHIconFooter = 0x0004,
        AllowDialogCancellation = 0x0008,
        UseCommandLinks = 0x0010,
        UseCommandLinksNoIcon = 0x0020,
        ExpandFooterArea = 0x0040,
        ExpandedByDefault = 0x0080,
        VerificationFlagChecked = 0x0100,
        ShowProgressBar = 0x0200,
        ShowMarqueeProgressBar = 0x0400,
        CallbackTimer = 0x0800,
        PositionRelativeToWindow = 0x1000,
        RtlLayout = 0x2000,
        NoDefaultRadioButton = 0x4000,
        CanBeMinimized = 0x8000
    }

    /// <summary>
    /// Arrives as msg in the callback; values must match the native notification codes.
    /// </summary>
    internal enum TaskDialogNotification : uint
    {
        Created = 0,
        Navigated = 1,
        ButtonClicked = 2,
        HyperlinkClicked = 3,
        Timer = 4,
        Destroyed = 5,
        RadioButtonClicked = 6,
        DialogConstructed = 7,
        VerificationClicked = 8,
        Help = 9,
        ExpandoButtonClicked = 10
    }

    internal enum TaskDialogMessage : uint
    {
        /// <summary>
        /// Used unchanged as the msg argument of SendMessage, so each value must equal its native
        /// message id.
        /// </summary>
        NavigatePage = 0x400 + 101,
        ClickButton = 0x400 + 102,
        SetMarqueeProgressBar = 0x400 + 103,
        SetProgressBarState = 0x400 + 104,
        SetProgressBarRange = 0x400 + 105,
        SetProgressBarPos = 0x400 + 106,
        SetProgressBarMarquee = 0x400 + 107,
        ClickRadioButton = 0x400 + 110,
        EnableButton = 0x400 + 111,
        EnableRadioButton = 0x400 + 112,
        ClickVerification = 0x400 + 113,
        SetButtonElevationRequiredState = 0x400 + 115
    }

    /// <summary>
    /// TASKDIALOGCONFIG, packed to 1 byte as in commctrl.h. The button arrays are native memory
    /// owned by the struct until <see cref="Free"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct TaskDialogConfig
    {
        /// <summary>
        /// Must hold the marshaled size of this struct, which depends on Pack = 1 and the field
        /// order below.
        /// </summary>
        public uint cbSize;
        public IntPtr hwndParent;
        public IntPtr hInstance;
        public TaskDialogFlags dwFlags;
        public CommonButton dwCommonButtons;
        public string pszWindowTitle;
        public IntPtr hMainIcon;
        public string pszMainInstruction;
        public string pszContent;
        /// <summary>
        /// Each count must match its array: FreeButtons destroys exactly that many entries.
        /// </summary>
        public uint cButtons;
        public IntPtr pButtons;
        public int nDefaultButton;
        public uint cRadioButtons;
        public IntPtr pRadioButtons;
        public int nDefaultRadioButton;
        public string pszVerificationText;
        public string pszExpandedInformation;
        public string pszExpandedControlText;
        public string pszCollapsedControlText;
        public IntPtr hFooterIcon;
        public string pszFooter;
        /// <summary>
        /// Marshaled as a function pointer; the delegate must stay referenced for as long as the
        /// dialog can call it.
        /// </summary>
        public TaskDialogCallback pfCallback;
        public IntPtr lpCallbackData;
        public uint cxWidth;

        /// <summary>
        /// Lays the buttons out back to back, so with entry size s the second starts at array + s.
        /// A null or empty array gives IntPtr.Zero, which matches a count of 0.
        /// </summary>
        public static IntPtr AllocButtons(CustomButton[] buttons)
        {
            if (buttons == null || buttons.Length == 0) return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(CustomButton));
            var array = Marshal.AllocHGlobal(size * buttons.Length);
            for (int i = 0; i < buttons.Length; i++)
                Marshal.StructureToPtr(buttons[i], array + i * size, false);
            return array;
        }

        /// <summary>
        /// Because the struct is a value type, the cleared pointers affect only the instance Free
        /// is called on.
        /// </summary>
        public void Free()
        {
            FreeButtons(ref this.pButtons, this.cButtons);
            FreeButtons(ref this.pRadioButtons, this.cRadioButtons);
        }

        private static void FreeButtons(ref IntPtr array, uint count)
        {
            if (array == IntPtr.Zero) return;
            int size = Marshal.SizeOf(typeof(CustomButton));
            // DestroyStructure frees the string memory that StructureToPtr allocated for each
            // button, before the block itself is freed.
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(array + i * size, typeof(CustomButton));
            Marshal.FreeHGlobal(array);
            array = IntPtr.Zero;
        }
    }

    /// <summary>
    /// comctl32's TaskDialogIndirect and the TDM_* messages sent to a showing dialog.
    /// </summary>
    internal static class TaskDialogInterop
    {
        [DllImport("comctl32.dll")]
        internal static extern int TaskDialogIndirect([In] ref TaskDialogConfig config, out int button, out int radioButton,
            [MarshalAs(UnmanagedType.Bool)] out bool verificationFlagChecked);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessage(IntPtr hwnd, TaskDialogMessage msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Widens both int arguments to pointer size for SendMessage.
        /// </summary>
        private static IntPtr Send(IntPtr hwnd, TaskDialogMessage msg, int wParam, int lParam)
        {
            return SendMessage(hwnd, msg, (IntPtr)wParam, (IntPtr)lParam);
        }

        public static void ClickButton(IntPtr hwnd, int buttonId)
        {
            Send(hwnd, TaskDialogMessage.ClickButton, buttonId, 0);
        }

        public static void ClickRadioButton(IntPtr hwnd, int buttonId)
        {
            Send(hwnd, TaskDialogMessage.ClickRadioButton, buttonId, 0);
        }

        public static void ClickVerification(IntPtr hwnd, bool isChecked, bool hasKeyboardFocus)
        {
            // wParam carries the new checked state; lParam says whether the box also takes
            // keyboard focus.
            Send(hwnd, TaskDialogMessage.ClickVerification, isChecked ? 1 : 0, hasKeyboardFocus ? 1 : 0);
        }

        public static void EnableButton(IntPtr hwnd, int buttonId, bool isEnabled)
        {
            Send(hwnd, TaskDialogMessage.EnableButton, buttonId, isEnabled ? 1 : 0);
        }

        public static void EnableRadioButton(IntPtr hwnd, int buttonId, bool isEnabled)
        {
            Send(hwnd, TaskDialogMessage.EnableRadioButton, buttonId, isEnabled ? 1 : 0);
        }

        public static void SetShieldButton(IntPtr hwnd, int buttonId, bool requiresElevation)
        {
            Send(hwnd, TaskDialogMessage.SetButtonElevationRequiredState, buttonId, requiresElevation ? 1 : 0);
        }

        /// <summary>
        /// Switches the bar to (or from) the marquee style and starts (or stops) its animation.
        /// </summary>
        public static void SetProgressBarMarquee(IntPtr hwnd, bool enabled, int speed)
        {
            // Switches the bar's style first, then starts or stops the animation, with the speed
            // in lParam.
            Send(hwnd, TaskDialogMessage.SetMarqueeProgressBar, enabled ? 1 : 0, 0);
            Send(hwnd, TaskDialogMessage.SetProgressBarMarquee, enabled ? 1 : 0, speed);
        }

        public static void SetProgressBar(IntPtr hwnd, int min, int max, int position, ProgressBarState state)
        {
            // Packs max into the high word and min into the low one: min 0 and max 100 give
            // 0x00640000. The range is set before the position, which is then read within it; the
            // state is applied last.
            Send(hwnd, TaskDialogMessage.SetProgressBarRange, 0, (max << 16) | (min & 0xFFFF));
            Send(hwnd, TaskDialogMessage.SetProgressBarPos, position, 0);
            Send(hwnd, TaskDialogMessage.SetProgressBarState, (int)state, 0);
        }

        /// <summary>
        /// TDM_NAVIGATE_PAGE: the dialog takes over <paramref name="config"/>; its native memory is
        /// released once the message returns.
        /// </summary>
        public static void ApplyStructToTaskDialog(IntPtr hwnd, TaskDialogConfig config)
        {
            // Unmanaged memory lets the whole struct travel as a pointer in lParam.
            var native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TaskDialogConfig)));
            try
            {
                Marshal.StructureToPtr(config, native, false);
                SendMessage(hwnd, TaskDialogMessage.NavigatePage, IntPtr.Zero, native);
                // Frees the string copies made by StructureToPtr; the finally then frees the block
                // and the button arrays.
                Marshal.DestroyStructure(native, typeof(TaskDialogConfig));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
                config.Free();
            }
        }
    }
}
