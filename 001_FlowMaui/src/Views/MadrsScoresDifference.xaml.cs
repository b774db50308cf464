using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views
{
    [XamlFilePath("Views/MadrsScoresDifference.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsScoresDifference : StackLayout
    {
        public MadrsScoresDifference()
        {
            InitializeComponent();
        }
    }
}
