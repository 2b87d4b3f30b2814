/*
 * A list cell built from compiled XAML that exposes its selected-state background colour as a
 * bindable property, so bindings can read and set it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseCell : ViewCell
    {
        /// <summary>
        /// Two-way mode with Color.Default as the default, so a binding also writes changes back to
        /// its source.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create("SelectedBackgroundColor", typeof(Xamarin.Forms.Color), typeof(ReleaseCell), Xamarin.Forms.Color.Default, BindingMode.TwoWay);
        public ReleaseCell() : base()
        {
            InitializeComponent();
        }

        public Xamarin.Forms.Color SelectedBackgroundColor
        {
            get { return (Xamarin.Forms.Color)GetValue(SelectedBackgroundColorProperty); }
            // An equal value is ignored, so it raises no extra change notification.
            set { if (SelectedBackgroundColor != value)
            { 
                SetValue(SelectedBackgroundColorProperty, value);
                OnPropertyChanged(nameof(SelectedBackgroundColor));
            }

            }

        }

    }

}
