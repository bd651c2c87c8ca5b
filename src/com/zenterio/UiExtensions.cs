/*
 * Extension methods for building WinForms layouts in code. Panels are FlowLayoutPanels that size
 * themselves to their content. Inputs and buttons are wired to callbacks as they are added, and
 * each helper returns the new control. fitToContent makes a form grow or shrink to fit what it
 * holds and centers it on the screen.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace com.zenterio
{
    /// <summary>
    /// Builds WinForms user interfaces in code
    /// </summary>
    public static class UiExtensions
    {
        public static FlowLayoutPanel addVerticalPanel(this Control self, int xPadding, int yPadding)
        {
            return self.addPanel(FlowDirection.TopDown, xPadding, yPadding, false);
        }

        public static FlowLayoutPanel addHorizontalPanel(this Control self, int xPadding, int yPadding, bool wrapContents = false)
        {
            return self.addPanel(FlowDirection.LeftToRight, xPadding, yPadding, wrapContents);
        }

        private static FlowLayoutPanel addPanel(this Control self, FlowDirection direction, int xPadding, int yPadding, bool wrapContents)
        {
            // AutoSize with GrowAndShrink makes the panel fit its children. The padding is applied
            // on both sides of each axis.
            return self.add(new FlowLayoutPanel
            {
                FlowDirection = direction,
                WrapContents = wrapContents,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(xPadding, yPadding, xPadding, yPadding)
            });
        }

        public static Label addLabel(this Control self, string text, float fontSizeMultiplier = 1f)
        {
            var label = new Label { Text = text, AutoSize = true };
            // The font is scaled from the default label font, so a 10 pt font with multiplier 1.5
            // becomes 15 pt. The default 1 keeps the size.
            label.Font = new Font(label.Font.FontFamily, label.Font.Size * fontSizeMultiplier);
            return self.add(label);
        }

        public static TextBox addTextInput(this Control self, string value, Func<string, bool> onChanged)
        {
            var input = self.add(new TextBox { Text = value });
            // Called on every text change with the full current text.
            input.TextChanged += (sender, args) => onChanged(input.Text);
            return input;
        }

        /// <summary>
        /// onChanged is only called with valid numbers
        /// </summary>
        public static TextBox addNumberInput(this Control self, double value, Func<double, bool> onChanged)
        {
            // The starting value and the parsing both use the invariant culture, so the decimal
            // separator is always ".".
            var input = self.add(new TextBox { Text = value.ToString(CultureInfo.InvariantCulture) });
            input.TextChanged += (sender, args) =>
            {
                double number;
                // NumberStyles.Float does not allow thousands separators. "1,5" is rejected and
                // nothing is reported, while "2e1" is reported as 20 and an empty box reports
                // nothing.
                if (double.TryParse(input.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    onChanged(number);
            };
            return input;
        }

        public static Button addButton(this Control self, string text, Action<Button> onClick)
        {
            var button = self.add(new Button { Text = text, AutoSize = true });
            // The handler passes the button itself, so callers can change it without a captured
            // variable.
            button.Click += (sender, args) => onClick(button);
            return button;
        }

        public static void showInNewWindow(this Form self, bool modal)
        {
            self.fitToContent();
            // ShowDialog blocks until the form is closed. Show returns at once.
            if (modal)
                self.ShowDialog();
            else
                self.Show();
        }

        internal static void fitToContent(this Form self)
        {
            self.AutoSize = true;
            self.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            self.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Returns the child with its own type, so callers can keep using it as a Label, TextBox or
        /// Button.
        /// </summary>
        private static T add<T>(this Control self, T child) where T : Control
        {
            self.Controls.Add(child);
            return child;
        }
    }
}
