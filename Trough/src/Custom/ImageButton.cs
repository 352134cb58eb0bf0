/*
 * Adds an ImageSource property, ButtonImage, to the WPF Button so that a style or template can
 * bind to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Trough.Custom
{
    public class ImageButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Defaults to null; AffectsRender makes a newly set image trigger a redraw of the button.
        /// </summary>
        public static readonly DependencyProperty ButtonImageProperty =
          DependencyProperty.Register(
             "ButtonImage", typeof(ImageSource), typeof(ImageButton),
             new FrameworkPropertyMetadata(null,
                                   FrameworkPropertyMetadataOptions.AffectsRender)
            );

        public ImageSource ButtonImage
        {
            get { return (ImageSource)GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        }
    }
}
