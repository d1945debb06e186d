using System;

namespace WindowsFormsAero
{
    /// <summary>
    /// Windows 10のバーチャルデスクトップを表します。
    /// </summary>
    public class VirtualDesktop
    {
        /// <summary>
        /// デスクトップのIDを取得または設定します。
        /// </summary>
        public Guid Id { get; set; }
    }
}
