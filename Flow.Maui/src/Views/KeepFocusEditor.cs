/*
 * An Editor with a bindable KeepFocus flag that defaults to true and binds two-way; its change
 * callback writes each new value back through the property.
 */
using Microsoft.Maui.Controls;

namespace Flow.Maui.Views
{
    public class KeepFocusEditor : Editor
    {
        /// <summary>
        /// Wraps KeepFocusProperty so XAML bindings and code share one stored value.
        /// </summary>
        public bool KeepFocus
        {
            get { return (bool)GetValue(KeepFocusProperty); }
            set { SetValue(KeepFocusProperty, value); }
        }

        /// <summary>
        /// TwoWay by default, so bindings also receive values set on the control.
        /// </summary>
        static readonly BindableProperty KeepFocusProperty =
            BindableProperty.Create(nameof(KeepFocus),
                typeof(bool),
                typeof(KeepFocusEditor),
                defaultValue: true,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: KeepFocusPropertyChanged);

        static void KeepFocusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (KeepFocusEditor)bindable;
            // The callback casts the bindable to KeepFocusEditor, so it only fits this type.
            entry.KeepFocus = (bool)newValue;
        }
    }
}
