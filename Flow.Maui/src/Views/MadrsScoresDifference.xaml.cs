/*
 * A StackLayout subclass whose XAML markup is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsScoresDifference : StackLayout
    {
        public MadrsScoresDifference()
        {
            // Creates the child elements declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
