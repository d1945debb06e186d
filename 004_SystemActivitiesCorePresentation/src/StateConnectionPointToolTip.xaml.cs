/*
 * Constructing this control loads its content from the paired XAML markup.
 */
namespace System.Activities.Core.Presentation
{
    partial class StateConnectionPointToolTip
    {
        public StateConnectionPointToolTip()
            : base()
        {
            // Without this call, the elements declared in XAML are never created.
            this.InitializeComponent();
        }
    }
}
