/*
 * Shows a pill-shaped option that, when its button or frame is tapped, marks itself checked,
 * restyles the frame and raises Tapped. Nothing here unchecks other options, so the owner must
 * clear them.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using Microsoft.Maui.Graphics;

namespace Flow.Maui.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LargeRadioButton : Frame
    {
        private bool isChecked = false;

        public event EventHandler Tapped;

        /// <summary>
        /// Setting this from code restyles the frame but never raises Tapped.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                UpdateImage();
            }
        }

        public int Value { get; set; }

        public Button Button => OptionButton;
        public string Text { get => OptionButton.Text; set => OptionButton.Text = value; }

        public LargeRadioButton()
        {
            InitializeComponent();

            OptionButton.Clicked += OptionButton_Clicked;
            FrameGestureRecognizer.Tapped += OptionButton_Clicked;
        }

        /// <summary>
        /// Both button clicks and frame taps arrive here, so tapping an already checked option
        /// raises Tapped again.
        /// </summary>
        private void OptionButton_Clicked(object sender, EventArgs e)
        {
            IsChecked = true;
            Tapped?.Invoke(this, null);
        }

        /// <summary>
        /// Runs only when IsChecked is set; until then the frame keeps its unchecked look from the
        /// XAML.
        /// </summary>
        private void UpdateImage()
        {
            Frame.BackgroundColor = IsChecked ? (Color)Application.Current.Resources["LightBlue"] : Colors.Transparent;
            Frame.BorderColor = IsChecked ? Colors.Transparent : (Color)Application.Current.Resources["FlowDefaultDarkTextColor"];
        }
    }
}
