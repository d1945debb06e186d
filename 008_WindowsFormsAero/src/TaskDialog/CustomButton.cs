/*
 * A pair of an int id and a string, laid out for passing to native code. TaskDialog uses it both
 * for its custom buttons and for its radio buttons. One constructor takes any id, and the other
 * takes a CommonButtonResult and stores it as the id.
 */
namespace WindowsFormsAero.TaskDialog
{
    /// <summary>
    /// Field order and Pack = 1 fix the native layout. The int id sits at offset 0 and the string
    /// pointer follows right after it at offset 4, with no padding even where pointers take 8
    /// bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
    Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct CustomButton
    {
        #region Fields

        int _id;
        /// <summary>
        /// The text is marshalled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        string _txt;

        #endregion

        #region Constructors

        /// <summary>
        /// カスタムボタン、またはカスタム ラジオ ボタンのために<see cref="CustomButton"/>の新しいインスタンスを生成します。
        /// </summary>
        /// <param name="id">格納するボタンのID。</param>
        /// <param name="text">格納するボタン上の文字列。</param>
        public CustomButton(int id, string text)
            : this()
        {
            // The : this() call zero-fills both fields first, which C# requires before property
            // setters can run inside a struct constructor.
            this.Id = id;
            this.Text = text;
        }

        /// <summary>
        /// 共通ボタンのために<see cref="CustomButton"/>の新しいインスタンスを生成します。
        /// </summary>
        /// <param name="commonResult">格納するボタンの種類。</param>
        /// <param name="text">格納するボタン上の文字列。</param>
        public CustomButton(CommonButtonResult commonResult, string text)
            : this()
        {
            // The enum value is narrowed through ushort, so only its low 16 bits are kept; for
            // example, a value of 0x10002 would be stored as 2.
            this.Id = (ushort)commonResult;
            this.Text = text;
        }

        #endregion

        #region Properties

        /// <summary>
        /// ボタンまたはラジオボタンのIDを取得または設定します。
        /// </summary>
        public int Id
        {
            get { return this._id; }
            set { this._id = value; }
        }
        
        /// <summary>
        /// ボタンまたはラジオボタン上の文字列を取得または設定します。
        /// </summary>
        public string Text
        {
            get { return this._txt; }
            set { this._txt = value; }
        }

        #endregion
    }
}
