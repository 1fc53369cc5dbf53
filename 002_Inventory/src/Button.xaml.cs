/*
 * Implements a clickable user control whose press and release run 250 ms brush animations and
 * raise Click. Pressing records the pointer position, fades the background from restingBrush to
 * white and fades the text from white to black. Releasing reverses both, raises Click only if a
 * press was recorded at a positive position, and then resets that position. Leaving the control
 * while the text is black plays the release animation without raising Click. Setting BGround
 * updates restingBrush so that the animations return to the chosen colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Inventory {
    /// <summary>
    /// Interaction logic for Button.xaml
    /// </summary>
    public partial class Button : UserControl {
        // If user did not press down on button and release it, then Click event should not happen
        private Point mouseDownPosition = new Point(0, 0);
        /// <summary>
        /// This is the background that the release and leave animations return to, and it is
        /// replaced whenever BGround is set.
        /// </summary>
        private Brush restingBrush =
            (SolidColorBrush)new BrushConverter().ConvertFrom("#26A0DA");

        public string Text {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public ImageSource Icon {
            get { return icon.Source; }
            set { icon.Source = value; }
        }

        public event System.EventHandler Click;

        public Brush BGround {
            get { return brd.Background; }
            // Also stored in restingBrush so the release animation returns to this colour rather than
            // the default.
            set { brd.Background = value; restingBrush = value; }
        }

        public double ISize {
            get { return icon.Height; }
            set { icon.Height = value; }
        }

        public double FSize {
            get { return text.FontSize; }
            set { text.FontSize = value; }
        }

        /// <summary>
        /// The property has only a setter, and only true has an effect: it rotates the text 90
        /// degrees and collapses the image column to zero width, while false changes nothing.
        /// </summary>
        public bool IsVerticalText {
            set {
                if (value) {
                    RotateTransform t = new RotateTransform();
                    t.Angle = 90;
                    text.LayoutTransform = t;
                    cdImage.Width = new GridLength(0);
                }
            }
        }

        public Button() {
            InitializeComponent();
        }

        protected void OnButtonClick(MouseButtonEventArgs e) {
            if (Click != null) {
                Click(this, System.EventArgs.Empty);
            }
        }

        #region animation
        /// <summary>
        /// Starts one storyboard with three parallel animations: the background goes from brdFrom
        /// to brdTo, the text foreground goes from txtFrom to txtTo, and the border brush runs the
        /// background pair in reverse.
        /// </summary>
        void BeginBrushAnimation(Brush brdFrom, Brush brdTo, Brush txtFrom, Brush txtTo, Duration duration) {
            BrushAnimation brushAnimationForBackground = new BrushAnimation {
                From = brdFrom,
                To = brdTo,
                Duration = duration
            };
            Storyboard.SetTarget(brushAnimationForBackground, brd);
            Storyboard.SetTargetProperty(brushAnimationForBackground, new PropertyPath(Border.BackgroundProperty));

            BrushAnimation brushAnimationForForeground = new BrushAnimation {
                From = txtFrom,
                To = txtTo,
                Duration = duration
            };
            Storyboard.SetTarget(brushAnimationForForeground, text);
            Storyboard.SetTargetProperty(brushAnimationForForeground, new PropertyPath(TextBlock.ForegroundProperty));

            BrushAnimation brushAnimationForBorderBrush = new BrushAnimation {
                From = brdTo,
                To = brdFrom,
                Duration = duration
            };
            Storyboard.SetTarget(brushAnimationForBorderBrush, brd);
            Storyboard.SetTargetProperty(brushAnimationForBorderBrush, new PropertyPath(Border.BorderBrushProperty));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(brushAnimationForBackground);
            storyboard.Children.Add(brushAnimationForForeground);
            storyboard.Children.Add(brushAnimationForBorderBrush);
            storyboard.Begin();
        }
        #endregion

        private void BrdPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            BeginBrushAnimation(restingBrush, Brushes.White, Brushes.White, Brushes.Black, new Duration(System.TimeSpan.FromMilliseconds(250)));
            mouseDownPosition = e.GetPosition(this);
        }

        private void BrdPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            BeginBrushAnimation(Brushes.White, restingBrush, Brushes.Black, Brushes.White, new Duration(System.TimeSpan.FromMilliseconds(250)));
            // A press at exactly 0 on either axis, or a release with no recorded press, raises no
            // Click, because the reset point (0,0) fails this test.
            if (mouseDownPosition.Y > 0 && mouseDownPosition.X > 0)
                OnButtonClick(e);
            // The reset means a later release without a press on this control raises no Click.
            mouseDownPosition = new Point(0, 0);
        }

        private void BrdMouseLeave(object sender, MouseEventArgs e) {
            // This reference check holds once the press animation has finished, because its final
            // value is the Brushes.Black instance itself, so leaving the control after pressing
            // restores the resting look.
            if (text.Foreground == Brushes.Black)
                BeginBrushAnimation(Brushes.White, restingBrush, Brushes.Black, Brushes.White, new Duration(System.TimeSpan.FromMilliseconds(250)));
        }
    }
}
