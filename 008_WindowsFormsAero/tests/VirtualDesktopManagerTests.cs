/*
 * Tests VirtualDesktopManager with two desktop GUIDs put into VIRTUAL_DESKTOPS by the static
 * constructor before any test runs. The assertions expect a new form on the first one, Current,
 * and a move to Other.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowsFormsAero;
using Xunit;

namespace WindowsFormsAeroTests
{
    public class VirtualDesktopManagerTests
    {
        private static readonly Guid Current = new Guid("0d2ba5f3-61c1-4c45-9a38-5e1f6f3c2a01");
        private static readonly Guid Other = new Guid("7be9f0c4-0a5e-4b1d-8f27-3c6d9e4b5a02");

        static VirtualDesktopManagerTests()
        {
            Environment.SetEnvironmentVariable("VIRTUAL_DESKTOPS", Current + "," + Other);
        }

        [Fact]
        public void AWindowMovesToAnotherDesktop()
        {
            using (var form = new Form())
            {
                Assert.True(VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(form));
                Assert.Equal(Current, VirtualDesktopManager.GetWindowDesktopId(form).Id);

                // The overloads taking a Form and taking its Handle are mixed on purpose, and must
                // agree.
                VirtualDesktopManager.MoveWindowToDesktop(form.Handle, new VirtualDesktop { Id = Other });

                Assert.False(VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(form.Handle));
                Assert.Equal(Other, VirtualDesktopManager.GetWindowDesktopId(form.Handle).Id);
            }
        }

        [Fact]
        public void FailuresRaiseCOMExceptionsWithTheirMessages()
        {
            using (var form = new Form())
            {
                // An unknown desktop GUID makes the move fail with a COMException, and the window
                // stays on Current.
                var move = Assert.Throws<COMException>(() => VirtualDesktopManager.MoveWindowToDesktop(form, new VirtualDesktop { Id = Guid.NewGuid() }));
                Assert.Equal("The window could not be moved to the virtual desktop.", move.Message);
                Assert.Equal(Current, VirtualDesktopManager.GetWindowDesktopId(form).Id);
            }
            // IntPtr.Zero is no window, so the lookup fails with its own message.
            var get = Assert.Throws<COMException>(() => VirtualDesktopManager.GetWindowDesktopId(IntPtr.Zero));
            Assert.Equal("The virtual desktop of the window could not be determined.", get.Message);
        }
    }
}
