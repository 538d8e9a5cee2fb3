// Stand-ins for the Extended WPF Toolkit controls IntegerUpDown, ColorPicker and SplitButton,
// written from their callers in src/. Only the members the callers use; the visuals are built in
// code.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, OnLimitChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        private readonly TextBox textBox;
        private bool typing;

        public IntegerUpDown()
        {
            textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            textBox.TextChanged += (s, e) => TakeTypedText();
            textBox.LostKeyboardFocus += (s, e) => CommitText();
            // Only Enter is handled here; the toolkit control also spins the value on the Up and
            // Down keys and the mouse wheel, which this stub does not.
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    CommitText();
                }
            };

            RepeatButton up = MakeSpinButton("M 0 4 L 3.5 0 L 7 4 Z");
            up.Click += (s, e) => Step(1);
            RepeatButton down = MakeSpinButton("M 0 0 L 7 0 L 3.5 4 Z");
            down.Click += (s, e) => Step(-1);

            Grid spin = new Grid { Width = 16 };
            spin.RowDefinitions.Add(new RowDefinition());
            spin.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(down, 1);
            spin.Children.Add(up);
            spin.Children.Add(down);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(spin, Dock.Right);
            panel.Children.Add(spin);
            panel.Children.Add(textBox);
            Content = panel;
        }

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        // Setting parses the digits into Value; getting returns the shown text.
        public string Text
        {
            // Text is a plain property in this stub, so it cannot be a binding target; in the
            // Extended WPF Toolkit it is a dependency property.
            get { return textBox.Text; }
            set
            {
                textBox.Text = value;
                CommitText();
            }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static RepeatButton MakeSpinButton(string arrow)
        {
            return new RepeatButton
            {
                Focusable = false,
                Padding = new Thickness(0),
                Content = new System.Windows.Shapes.Path { Data = Geometry.Parse(arrow), Fill = Brushes.Black }
            };
        }

        private void Step(int delta)
        {
            int current = Value ?? 0;
            if ((delta > 0 && current < Maximum) || (delta < 0 && current > Minimum))
            {
                Value = current + delta;
            }
        }

        // An empty box clears Value; text that is not a number puts the shown value back.
        private void CommitText()
        {
            string text = textBox.Text == null ? "" : textBox.Text.Trim();
            int parsed;
            if (text.Length == 0)
            {
                Value = null;
            }
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out parsed))
            {
                Value = parsed;
            }
            ShowValue();
        }

        // Typed text is taken as it changes when it is a number; the box keeps what was typed.
        private void TakeTypedText()
        {
            int parsed;
            if (int.TryParse(textBox.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out parsed))
            {
                typing = true;
                Value = parsed;
                typing = false;
            }
        }

        private void ShowValue()
        {
            textBox.Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            IntegerUpDown control = (IntegerUpDown)d;
            int? value = (int?)baseValue;
            if (!value.HasValue)
            {
                return null;
            }
            return Math.Max(control.Minimum, Math.Min(control.Maximum, value.Value));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown control = (IntegerUpDown)d;
            if (!control.typing)
            {
                control.ShowValue();
            }
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private readonly Border swatch;
        private readonly TextBlock hexText;

        public ColorPicker()
        {
            swatch = new Border
            {
                Width = 16,
                Height = 16,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 4, 0)
            };
            hexText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

            StackPanel face = new StackPanel { Orientation = Orientation.Horizontal };
            face.Children.Add(swatch);
            face.Children.Add(hexText);

            Button button = new Button
            {
                Content = face,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(3, 1, 3, 1)
            };
            button.Click += (s, e) => PickColor();
            Content = button;
            ShowColor();
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private void PickColor()
        {
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                dlg.FullOpen = true;
                if (SelectedColor.HasValue)
                {
                    Color c = SelectedColor.Value;
                    dlg.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                }
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The WinForms color dialog has no alpha channel, so the chosen color is
                    // always opaque and any alpha of the old color is dropped; the toolkit's own
                    // picker can also edit alpha.
                    SelectedColor = Color.FromArgb(255, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                }
            }
        }

        private void ShowColor()
        {
            if (SelectedColor.HasValue)
            {
                Color c = SelectedColor.Value;
                swatch.Background = new SolidColorBrush(c);
                hexText.Text = string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
            }
            else
            {
                swatch.Background = Brushes.Transparent;
                hexText.Text = "";
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker control = (ColorPicker)d;
            control.ShowColor();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }

    public class SplitButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(SplitButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
            "Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

        public SplitButton()
        {
            Template = BuildTemplate();
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        // Main button | arrow toggle, and a popup under both that shows DropDownContent.
        private static ControlTemplate BuildTemplate()
        {
            FrameworkElementFactory main = new FrameworkElementFactory(typeof(Button), "PART_Main");
            main.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(ContentProperty));

            FrameworkElementFactory arrow = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path));
            arrow.SetValue(System.Windows.Shapes.Path.DataProperty, Geometry.Parse("M 0 0 L 7 0 L 3.5 4 Z"));
            arrow.SetValue(System.Windows.Shapes.Shape.FillProperty, Brushes.Black);

            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(ToggleButton), "PART_Toggle");
            toggle.SetValue(DockPanel.DockProperty, Dock.Right);
            toggle.SetValue(FrameworkElement.WidthProperty, 16.0);
            toggle.SetValue(UIElement.FocusableProperty, false);
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            toggle.AppendChild(arrow);

            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DropDownContentProperty));

            FrameworkElementFactory dropDown = new FrameworkElementFactory(typeof(Border), "PART_DropDown");
            dropDown.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            dropDown.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            dropDown.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            dropDown.AppendChild(presenter);

            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            popup.AppendChild(dropDown);

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(popup);
            root.AppendChild(toggle);
            root.AppendChild(main);

            return new ControlTemplate(typeof(SplitButton)) { VisualTree = root };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button main = GetTemplateChild("PART_Main") as Button;
            if (main != null)
            {
                main.Click += (s, e) =>
                {
                    e.Handled = true;
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                };
            }

            Popup popup = GetTemplateChild("PART_Popup") as Popup;
            ToggleButton toggle = GetTemplateChild("PART_Toggle") as ToggleButton;
            if (popup != null && toggle != null)
            {
                popup.PlacementTarget = this;
                // While open, a click on the arrow only closes the popup (StaysOpen is false);
                // it must not reach the toggle and open it again.
                popup.Opened += (s, e) => toggle.IsHitTestVisible = false;
                popup.Closed += (s, e) => toggle.IsHitTestVisible = true;
            }

            // A click on an item in the drop-down closes it.
            Border dropDown = GetTemplateChild("PART_DropDown") as Border;
            if (dropDown != null)
            {
                dropDown.PreviewMouseLeftButtonUp += (s, e) => IsOpen = false;
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                SplitButton control = (SplitButton)d;
                control.RaiseEvent(new RoutedEventArgs(OpenedEvent, control));
            }
        }
    }
}
