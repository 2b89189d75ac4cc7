using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace EasyEstimation
{
    /// <summary>
    /// Theta3.xaml の相互作用ロジック
    /// </summary>
    public partial class Theta3 : Window
    {
        /// <summary>
        /// Set through setParent; SetButton_Click writes to it, so setParent must be called before
        /// the button is clicked.
        /// </summary>
        private Theta1 f1 = null;

        public Theta3()
        {
            InitializeComponent();
        }

        public void setParent(Theta1 parent)
        {
            this.f1 = parent;
        }

        private void MinThetaBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A lone "-" is kept so a negative number can be typed; any other text that fails
            // integer parsing is cleared, so "1.5" or "a" becomes empty.
            TextBox textBox = (TextBox)sender;
            if (textBox.Text != "-")
            {
                int x;

                if (!int.TryParse(textBox.Text, out x) || textBox.Text == "")
                {
                    textBox.Text = "";
                }
            }
        }

        private void MaxThetaBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as the minimum box: only integers or a lone "-" survive.
            TextBox textBox = (TextBox)sender;
            if (textBox.Text != "-")
            {
                int x;

                if (!int.TryParse(textBox.Text, out x) || textBox.Text == "")
                {
                    textBox.Text = "";
                }
            }
        }

        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty box or a lone "-" falls back to the default -10; otherwise the integer text
            // is converted to double.
            if (MinThetaBox.Text == "" || MinThetaBox.Text == "-")
            {
                f1.MinTheta = -10;
            }
            else
            {
                f1.MinTheta = Convert.ToDouble(MinThetaBox.Text);
            }

            // Same fallback for the maximum, defaulting to 10.
            if (MaxThetaBox.Text == "" || MaxThetaBox.Text == "-")
            {
                f1.MaxTheta = 10;
            }
            else
            {
                f1.MaxTheta = Convert.ToDouble(MaxThetaBox.Text);
            }

            // Owner must have been set by whoever opened this window.
            this.Owner.Show();
            this.Close();
        }
    }
}
