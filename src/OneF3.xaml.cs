/*
 * Draws a scree plot of the first ten entries of Value on a canvas, with a Y axis whose maximum is
 * YAxis rounded up to a multiple of 5. The caller sets Value, YAxis and intLang before the window
 * loads. Window_Loaded sets the texts, puts the rounded YAxis into the text box and calls
 * LineGraph. LineGraph rereads the box on every call, so Refresh redraws with a maximum the user
 * has typed. The end button shows the owner window again before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace EasyEstimation
{
    /// <summary>
    /// OneF3.xaml の相互作用ロジック
    /// </summary>
    public partial class OneF3 : Window
    {
        OneF1 f1;
        public int intLang = 0;
        /// <summary>
        /// Heights to plot; only indices 0 to 9 are drawn, under X labels 1 to 10.
        /// </summary>
        public double[] Value = new double[10];
        /// <summary>
        /// Y axis maximum in data units, rounded up to a multiple of 5 before use.
        /// </summary>
        public int YAxis = 0;

        public OneF3()
        {
            InitializeComponent();
        }



        public void setParent(OneF1 parent)
        {
            this.f1 = parent;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                this.Title = "Scree plot";
                textBlock1.Text = "Maximum Y Axis";
                RefreshButton.Content = "Refresh";
            }
            else
            {
                this.Title = "スクリープロット";
                textBlock1.Text = "Y軸の最大値";
                RefreshButton.Content = "グラフ　再表示";
            }


            // Rounds up to the next multiple of 5, so the tick labels YAxis/5 × k are whole
            // numbers; for example, 12 becomes 12 + 5 - 2 = 15.
            if (this.YAxis % 5 != 0)
            {
                this.YAxis += 5 - (this.YAxis % 5);
            }
            YAxisBox.Text = YAxis.ToString();


            this.LineGraph();
        }

        private void YAxisBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int i;
            // Clears any text that is not a whole number, so the box holds either an integer or
            // nothing.
            if (!int.TryParse(tb.Text, out i) || tb.Text == "")
            {
                tb.Text = "";
            }
        }


        private void LineGraph()
        {
            try
            {
                GraphCanvas.Children.Clear();
                // An empty or out-of-range box throws here, and the catch leaves the canvas blank.
                YAxis = Convert.ToInt32(YAxisBox.Text);
                if (this.YAxis % 5 != 0)
                {
                    this.YAxis += 5 - (this.YAxis % 5);
                }
                //横線
                Line line = new Line();
                // The baseline runs along y 270 from x 50 to 480, and the vertical axis runs at x
                // 50 from y 270 up to y 10.
                line.X1 = 50; line.Y1 = 270;
                line.X2 = 480; line.Y2 = 270;
                line.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(line);

                //縦線
                line = new Line();
                line.X1 = 50; line.Y1 = 270;
                line.X2 = 50; line.Y2 = 10;
                line.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(line);

                //Y　5目盛
                TextBlock tb;
                Ellipse ellipse;
                // Ticks are drawn top-down at y 20, 70, …, 220, while labels go bottom-up at top
                // 208 - 50i. Label YAxis/5 × (i+1) therefore sits beside tick y 220 - 50i; for
                // example, YAxis 15 puts 3 near y 220 and 15 near y 20.
                for (int i = 0; i < 5; i++)
                {
                    //Y　短い線
                    line = new Line();
                    line.X1 = 50; line.Y1 = i * 50 + 20;
                    line.X2 = 55; line.Y2 = i * 50 + 20;
                    line.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    //数値を代入
                    string temp = "";
                    // Values below 10 get a leading space so that one- and two-digit labels line
                    // up against the right anchor.
                    if (YAxis / 5 * (i + 1) < 10)
                    {
                        temp = " " + Convert.ToString(YAxis / 5 * (i + 1));
                    }
                    else
                    {
                        temp = Convert.ToString(YAxis / 5 * (i + 1));
                    }

                    tb = new TextBlock();
                    tb.Text = temp;
                    tb.FontSize = 16;
                    Canvas.SetTop(tb, i * -50 + 208);
                    Canvas.SetRight(tb, 518);
                    GraphCanvas.Children.Add(tb);
                }
                //X軸10目盛
                for (int i = 0; i < 10; i++)
                {
                    //X軸短い線
                    line = new Line();
                    // Point i sits at x = 80 + 40i, from 80 to 440, with its label starting 5
                    // pixels to the left.
                    line.X1 = i * 40 + 80; line.Y1 = 270;
                    line.X2 = i * 40 + 80; line.Y2 = 265;
                    line.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    //数値を代入
                    string temp = Convert.ToString(i + 1);
                    tb = new TextBlock();
                    tb.Text = temp;
                    tb.FontSize = 16;
                    Canvas.SetTop(tb, 270);
                    Canvas.SetLeft(tb, i * 40 + 75);
                    GraphCanvas.Children.Add(tb);

                    //点
                    ellipse = new Ellipse();
                    ellipse.Fill = System.Windows.Media.Brushes.Gray;
                    ellipse.Width = 10;
                    ellipse.Height = 10;
                    // The scale is 250 pixels per YAxis units above the baseline at 270, and the
                    // 10-pixel dot is shifted up and left by 5 to centre it. For example, YAxis 15
                    // and Value 6 put the centre at 270 - 100 = 170.
                    Canvas.SetTop(ellipse, 265 - (Value[i]) * (250.0 / this.YAxis));
                    Canvas.SetLeft(ellipse, i * 40 + 80 - 5);
                    GraphCanvas.Children.Add(ellipse);

                    //線
                    if (i != 0)
                    {
                        line = new Line();
                        line.X1 = i * 40 + 80; line.Y1 = 270 - (Value[i]) * (250.0 / this.YAxis);
                        line.X2 = (i - 1) * 40 + 80; line.Y2 = 270 - (Value[i - 1]) * (250.0 / this.YAxis);
                        line.Stroke = System.Windows.Media.Brushes.Black;
                        GraphCanvas.Children.Add(line);
                    }
                }
            }
            catch
            {
                // Any error during drawing leaves an empty canvas instead of a partial graph.
                GraphCanvas.Children.Clear();
            }
        }

        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner must be set by whoever opened this window; the owner is shown again before
            // this one closes.
            this.Owner.Show();
            this.Close();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.LineGraph();
        }
    }
}
