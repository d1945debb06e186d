using WindowsFormsAero.Dwm;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace WindowsFormsAero
{
    /// <summary>
    /// Windows 10のバーチャルデスクトップを管理するAPIを管理するクラスです.
    /// </summary>
    /// <remarks>
    /// Windows 10では、非公開API以外にバーチャルデスクトップのアドオンがいくつか存在しており、バーチャルデスクトップを
    /// 制御するAPIも存在します。そのアドオンの1つであるVirtualDesktopAccessorがジョークウェアな名前のわりに利便性が高い
    /// ことから、本クラスではこのアドオンを利用することを想定して作成されています。ただ、入手元不明なバイナリが配布されて
    /// いることになるため、本クラスにおける制御系の関数を実際に呼び出す場合は必ず自己責任で制御すなわちソースからコンパイルしたバイナリ
    /// で制御を行ってください。
    /// </remarks>
    public static class VirtualDesktopManager
    {
        /// <summary>
        /// <paramref name="topLevelHwnd"/>が現在のデスクトップ上にあるかどうかを判定します。
        /// </summary>
        /// <param name="topLevelHwnd">判定するウィンドウハンドル。</param>
        /// <returns>
        /// <paramref name="topLevelHwnd"/>が現在のデスクトップ上にある場合は<see langword=True />を、それ以外の場合は<see langword=False />を返します。
        /// </returns>
        public static bool IsWindowOnCurrentVirtualDesktop(IntPtr topLevelHwnd)
        {
            // The handle is passed through unchecked; whether it is a top-level window is left to
            // the native call.
            return APILink.IsWindowOnCurrentVirtualDesktop(topLevelHwnd);
        }

        /// <summary>
        /// <paramref name="form"/>が現在のデスクトップ上にあるかどうかを判定します。
        /// </summary>
        /// <param name="form">判定するフォーム。</param>
        /// <returns>
        /// <paramref name="form"/>が現在のデスクトップ上にある場合は<see langword=True />を、それ以外の場合は<see langword=False />を返します。
        /// </returns>
        public static bool IsWindowOnCurrentVirtualDesktop(Form form)
        {
            // Reading form.Handle creates the window handle if the form has none yet, so this can
            // force handle creation.
            return APILink.IsWindowOnCurrentVirtualDesktop(form.Handle);
        }

        /// <summary>
        /// <paramref name="topLevelHwnd"/>がどのデスクトップにあるか取得します。
        /// </summary>
        /// <param name="topLevelHwnd">判定するウィンドウハンドル。</param>
        /// <returns>
        /// <paramref name="topLevelHwnd"/>のデスクトップを表現する <see cref="VirtualDesktop"/> インスタンスを返します。
        /// </returns>
        public static VirtualDesktop GetWindowDesktopId(IntPtr topLevelHwnd)
        {
            // An empty GUID is the only failure signal checked here; any other value is taken as a
            // valid desktop id.
            var guid = APILink.GetWindowDesktopId(topLevelHwnd);
            // Empty is treated as failure and raised as a COMException rather than returned, so
            // callers never see a VirtualDesktop with an empty Id.
            if (guid == Guid.Empty)
                throw new COMException(Messages.GetString("VirtualDesktopManager:GetWindowDesktopIdFailed"));
            // Only the Id is filled in; equality between desktops is therefore a matter of
            // comparing this GUID.
            return new VirtualDesktop() { Id = guid };
        }

        /// <summary>
        /// <paramref name="form"/>がどのデスクトップにあるか取得します。
        /// </summary>
        /// <param name="form">判定するフォーム。</param>
        /// <returns>
        /// <paramref name="form"/>のデスクトップを表現する <see cref="VirtualDesktop"/> インスタンスを返します。
        /// </returns>
        public static VirtualDesktop GetWindowDesktopId(Form form)
        {
            // Same rule as the handle overload: form.Handle may create the handle, and an empty
            // GUID means failure.
            var guid = APILink.GetWindowDesktopId(form.Handle);
            if (guid == Guid.Empty)
                throw new COMException(Messages.GetString("VirtualDesktopManager:GetWindowDesktopIdFailed"));
            return new VirtualDesktop() { Id = guid };
        }

        /// <summary>
        /// <paramref name="topLevelHwnd"/>を<paramref name="target"/>が表すデスクトップへ移動します。
        /// </summary>
        /// <param name="topLevelHwnd">移動するウィンドウハンドル。</param>
        /// <param name="target">移動先のデスクトップを表現する<see cref="VirtualDesktop"/>インスタンス。</param>
        public static void MoveWindowToDesktop(IntPtr topLevelHwnd, VirtualDesktop target)
        {
            // A negative return is read as an HRESULT-style failure; zero and positive values
            // count as success.
            if (APILink.MoveWindowToDesktop(topLevelHwnd, target.Id) < 0)
                throw new COMException(Messages.GetString("VirtualDesktopManager:MoveWindowToDesktopFailed"));
        }

        /// <summary>
        /// <paramref name="form"/>を<paramref name="target"/>が表すデスクトップへ移動します。
        /// </summary>
        /// <param name="form">移動するフォーム。</param>
        /// <param name="target">移動先のデスクトップを表現する<see cref="VirtualDesktop"/>インスタンス。</param>
        public static void MoveWindowToDesktop(Form form, VirtualDesktop target)
        {
            // target is dereferenced without a null check, so a null target throws
            // NullReferenceException before the native call.
            if (APILink.MoveWindowToDesktop(form.Handle, target.Id) < 0)
                throw new COMException(Messages.GetString("VirtualDesktopManager:MoveWindowToDesktopFailed"));
        }
    }
}
