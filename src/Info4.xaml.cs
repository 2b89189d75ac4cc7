/*
　このプログラムはEasy Estimationの「テスト情報量」ウィンドウのプログラムです。
*/

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;

namespace EasyEstimation
{
    /// <summary>
    /// Info4.xaml の相互作用ロジック
    /// </summary>
    public partial class Info4 : System.Windows.Window
    {
        /// <summary>
        /// Holds a folder path. CSVOutButton_Click appends "TestInfo.csv" or "TCC.csv" to it before
        /// writing and then cuts it back to its last backslash, so it should end with a backslash
        /// when the window opens.
        /// </summary>
        public string OutFileName="";

        /// <summary>
        /// Language switch. 0 selects the English captions in TIFWindow_Loaded and
        /// ChangeGraphButton_Click, and any other value selects the Japanese captions.
        /// </summary>
        public int intLang = 0;

        /// <summary>
        /// Multiplied into every logistic and softmax exponent in the probability and information
        /// formulas. Only the exact value 1.702 gives the label "Const. D=1.702"; every other value
        /// is labelled "Const. D=1.0".
        /// </summary>
        public double D = 1.0;

        //座標刻み
        public int YAxis=20;

        //呼び出し元のフォーム
        Info1 f1;

        /// <summary>
        /// Largest test information seen by LineInfo so far. It starts at 20 and is only ever
        /// raised, never lowered. TIFWindow_Loaded compares it with YAxis after the first draw to
        /// decide whether to widen the axis.
        /// </summary>
        public double MaxYAxis = 20.0;

        /// <summary>
        /// Set in TIFWindow_Loaded when any item uses the NRM model. It hides the curve switch, so
        /// the characteristic-curve drawing, which has no NRM branch, is not reached for such
        /// tests.
        /// </summary>
        public bool booNRM;
        /// <summary>
        /// Either "Info" or "TCC". It picks which curve RefreshButton_Click redraws and which CSV
        /// file CSVOutButton_Click writes, and ChangeGraphButton_Click toggles it.
        /// </summary>
        public string strLineType = "Info";

        public Info4()
        {
            InitializeComponent();
        }

        //親画面の設定
        public void setParent(Info1 parent)
        {
            // Must be called before the window loads. TIFWindow_Loaded and every calculation read
            // the item count, models, use flags and parameters from this parent without a null
            // check.
            this.f1 = parent;
        }

        //終了ボタン
        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            // Relies on Owner having been set by the caller. The owner window is shown again
            // before this one closes.
            this.Owner.Visibility = Visibility.Visible;
            this.Close();
        }

        //起動
        private void TIFWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets every caption in code from intLang, so both languages share one window layout.
            if (intLang == 0)
            {
                this.Title = "Test Information";
                YAxistextBlock.Text = "Maximum Y Axis";
                RefreshButton.Content = "Refresh";
                CSVOutButton.Content = "Output CSV file";
                FinishtextBlock.Text = "Output completed !!";
                textBlock1.Text = "File name is \"TestInfo.csv\".";
                LinetextBlock.Text = "Test Information \r\n curve";
                Data01textBlock.Text = "Minimum value\r\nData";
            }
            else
            {
                this.Title = "テスト情報量";
                YAxistextBlock.Text = "Y軸の最大値";
                RefreshButton.Content = "グラフ再描画";
                CSVOutButton.Content = "CSVファイル出力";
                FinishtextBlock.Text = "出力\u3000完了 !!";
                textBlock1.Text = "ファイル名は \"TestInfo.csv\".";
                LinetextBlock.Text = "テスト情報曲線";
                Data01textBlock.Text = "データの最小値";
            }
            // Exact floating-point comparison, so a value such as 1.7 gets the "D=1.0" label even
            // though D itself is still used in the formulas.
            if (D == 1.702)
            {
                ConstDText.Text = "Const. D=1.702";
            }
            else
            {
                ConstDText.Text = "Const. D=1.0";
            }
            // The completion message, the minimum-value selector and its caption only matter after
            // a CSV is written or in TCC mode, so they start hidden.
            FinishtextBlock.Visibility = Visibility.Hidden;
            Data01textBlock.Visibility = Visibility.Hidden;
            // "1" is the default choice, which adds one point per used item to the characteristic
            // curve. ThetaIntervalBox only affects CSV output; the graph always steps by 0.1.
            Combo01Box.Text = "1";
            Combo01Box.Visibility = Visibility.Hidden;
            ThetaIntervalBox.Text = "0.1";

            booNRM = false;
            // Scans every item, including items not in use, so a single NRM item anywhere disables
            // the switch.
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                if (f1.strModel[i] == "NRM")
                {
                    booNRM = true;
                }
            }

            if (booNRM)
            {
                ChangeGraphButton.Visibility = Visibility.Hidden;
            }
            
            // The first draw must come before the check below, because that draw is what raises
            // MaxYAxis to the curve's peak.
            LineInfo();

            // Widens the axis when the peak exceeds the current maximum. The peak is rounded to an
            // integer and raised to the next multiple of 5: a peak of 23.4 becomes 23 and then 25,
            // and a peak that rounds to exactly 25 becomes 30. A peak of 20.4 rounds to 20 and
            // leaves the axis unchanged. The box is updated first because LineInfo reads YAxis
            // back from YAxisBox.
            if (Convert.ToInt32(MaxYAxis) > YAxis)
            {
                YAxis = Convert.ToInt32(MaxYAxis) + (5 - (Convert.ToInt32(MaxYAxis) % 5));
                YAxisBox.Text = YAxis.ToString();
                LineInfo();
            }

        }

        /// <summary>
        /// Clears the box whenever int.TryParse rejects its text. A cleared box makes the next
        /// LineInfo call fail at Convert.ToInt32, which shows "Error !".
        /// </summary>
        private void YAxisBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox obj = (TextBox)sender;
            int result;
            //半角のみ(int型のみ)
            if (int.TryParse(obj.Text, out result) == false | obj.Text == "")
            {
                obj.Text = "";
            }
        }

        //曲線の描く　テスト情報量
        private void LineInfo()
        {
            // One catch covers the whole method. Bad text in the boxes, a zero-width θ range (500
            // divided by 0) or the item arrays can all throw, which leaves the canvas partly drawn
            // and shows "Error !".
            try
            {
                // Each call redraws from scratch, so the old axes, labels and curve are removed
                // first.
                GraphCanvas.Children.Clear();

                // Rounds up to a multiple of 5 so that the five tick labels below, computed with
                // integer division YAxis / 5, come out exact. For example, 22 becomes 25, giving
                // labels 5, 10, 15, 20, 25. The rounded value is not written back to YAxisBox.
                YAxis = Convert.ToInt32(YAxisBox.Text);//Y軸の最大値
                if (YAxis % 5 != 0)
                {
                    YAxis = YAxis + (5 - (YAxis % 5));
                }


                //座標を描く
                Line axisLine;
                //X軸
                axisLine = new Line();
                // Plot geometry shared by both curves. x runs from 50 to 570 with θ ticks starting
                // at 60. y runs from 360 (value 0) up to 10 (the axis maximum), a height of 350
                // pixels.
                axisLine.X1 = 50;
                axisLine.Y1 = 360;
                axisLine.X2 = 570;
                axisLine.Y2 = 360;
                axisLine.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(axisLine);
                //Y軸
                axisLine = new Line();
                axisLine.X1 = 50;
                axisLine.Y1 = 360;
                axisLine.X2 = 50;
                axisLine.Y2 = 10;
                axisLine.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(axisLine);

                //Y座標表示
                YAxistextBlock.Visibility = Visibility.Visible;
                YAxisBox.Visibility = Visibility.Visible;
                TextBlock YtextBlock = new TextBlock();

                // Ticks are placed top-down at y = 10, 80, 150, 220, 290, while labels are placed
                // bottom-up. Label i, with value YAxis/5*(i+1), therefore sits by the tick at y =
                // 290 − 70i. With YAxis 20, label 4 sits at 290, which matches the curve mapping
                // 360 − 4*350/20 = 290.
                for (int i = 0; i < 5; i++)
                {
                    axisLine = new Line();
                    axisLine.X1 = 50;
                    axisLine.Y1 = (i * 70) + 10;
                    axisLine.X2 = 55;
                    axisLine.Y2 = (i * 70) + 10;
                    axisLine.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(axisLine);

                    string strData = "";
                    // A leading space pads one-digit values so they line up with two-digit ones,
                    // since the labels are anchored 568 pixels from the canvas's right edge.
                    if (YAxis / 5 * (i + 1) < 10)
                    {
                        strData = " " + Convert.ToString(YAxis / 5 * (i + 1));
                    }
                    else
                    {
                        strData = Convert.ToString(YAxis / 5 * (i + 1));
                    }

                    YtextBlock = new TextBlock();
                    YtextBlock.Text = strData;
                    YtextBlock.FontSize = 16;
                    Canvas.SetTop(YtextBlock, (i * -70) + 278);
                    Canvas.SetRight(YtextBlock, 568);
                    GraphCanvas.Children.Add(YtextBlock);
                }

                //0
                YtextBlock = new TextBlock();
                YtextBlock.Text = "0";
                YtextBlock.FontSize = 16;
                Canvas.SetTop(YtextBlock, 350);
                Canvas.SetRight(YtextBlock, 566);
                GraphCanvas.Children.Add(YtextBlock);

                //X座標表示
                int intStepNum = Convert.ToInt32(ThetaEBox.Text) - Convert.ToInt32(ThetaSBox.Text);//座標の最大値
                // intStepNum is the whole-number span of the θ range, and ticks are spaced by the
                // integer 500 / intStepNum. For example, θ from −3 to 3 gives 6 steps of 83
                // pixels, with ticks at x = 60, 143, …, 558. Fractional text in either box makes
                // Convert.ToInt32 throw, which ends in the catch.
                for (int i = 0; i < intStepNum + 1; i++)
                {
                    axisLine = new Line();
                    axisLine.X1 = (i * (500 / intStepNum)) + 60;
                    axisLine.Y1 = 360;
                    axisLine.X2 = (i * (500 / intStepNum)) + 60;
                    axisLine.Y2 = 355;
                    axisLine.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(axisLine);

                    TextBlock XtextBlock = new TextBlock();
                    XtextBlock.Text = Convert.ToString(Convert.ToInt32(ThetaSBox.Text) + i);
                    XtextBlock.FontSize = 16;
                    Canvas.SetTop(XtextBlock, 366);
                    Canvas.SetLeft(XtextBlock, (i * (500 / intStepNum)) + 56);
                    GraphCanvas.Children.Add(XtextBlock);
                }

                //曲線を描く
                Polyline polylineLine;
                polylineLine = new Polyline();
                polylineLine.Stroke = System.Windows.Media.Brushes.Blue;

                //曲線の値を算出する
                double theta = 0.0;//能力値
                double P = 0.0;//正答確率
                double I = 0.0;//テスト情報量

                // Steps θ by 0.1 from the start value. The bound end + 0.1 keeps the end value
                // itself in range despite rounding in the repeated additions. Each pass sums
                // information over the used items and adds one point to the polyline.
                for (theta = Convert.ToDouble(ThetaSBox.Text); theta < Convert.ToDouble(ThetaEBox.Text) + 0.1; theta = theta + 0.1)
                {//セッティングパネルで指定された数値の範囲をする
                    I = 0;
                    for (int j = 0; j < f1.intAllItemNum; j++)
                    {
                        // Items whose use flag is 0 contribute nothing. Models other than the six
                        // named below are also skipped.
                        if (f1.intUseItem[j] != 0)
                        {
                            if (f1.strModel[j] == "1PL" || f1.strModel[j] == "2PL" || f1.strModel[j] == "3PL")
                            {
                                double Info = 0.0;
                                P = dblP_jc3PL(theta, j);
                                // Item information in the 3PL form, (D·a)² (P − c)² (1 − P) / (P
                                // (1 − c)²). With c = 0 this reduces to (D·a)² P (1 − P). Example:
                                // a = 1, c = 0, D = 1 and θ = b give P = 0.5 and information 0.25.
                                Info = ((D * f1.dblParaA[j][0]) * (D * f1.dblParaA[j][0])) * ((P - f1.dblParaC[j]) * (P - f1.dblParaC[j]) * (1.0 - P) / (P * (1.0 - f1.dblParaC[j]) * (1.0 - f1.dblParaC[j])));
                                I = I + Info;
                            }
                            else if (f1.strModel[j] == "GRM" || f1.strModel[j] == "GRMA")
                            {
                                // Categories run from 0 up to the number of thresholds, so an item
                                // with two b values has three categories: 0, 1 and 2.
                                for (int c = 0; c < f1.dblParaB[j].Length + 1; c++)
                                {
                                    double Info = 0.0;
                                    double resultP = 0.0;
                                    double r1 = 0.0, r2 = 0.0;
                                    // r1 is the boundary curve at threshold c and r2 the one at
                                    // threshold c − 1. The fixed values 1 for the lowest category
                                    // and 0 for the highest make their r(1 − r) terms vanish,
                                    // since 1·0 = 0 and 0·1 = 0.
                                    resultP = dblP_jc(theta, j, c);//反応kを取る確率
                                                                   //P0から P m迄確率計算
                                    if (c == 0)
                                    {
                                        r1 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
                                        r2 = 1;
                                    }
                                    else if (c == f1.dblParaB[j].Length)
                                    {
                                        r1 = 0;
                                        r2 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])));
                                    }
                                    else
                                    {
                                        r1 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
                                        r2 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])));
                                    }
                                    // Squares the derivative of the category probability; the line
                                    // below divides it by that probability and adds it, summed
                                    // over all categories.
                                    Info = ((D * f1.dblParaA[j][0]) * (r2 * (1.0 - r2) - r1 * (1 - r1))) * ((D * f1.dblParaA[j][0]) * (r2 * (1.0 - r2) - r1 * (1 - r1)));//テスト情報量
                                    I = I + (Info / resultP);
                                }

                            }
                            else if (f1.strModel[j] == "NRM")
                            {
                                // For NRM, dblParaA[j] holds one slope per category. dblParaB[j]
                                // needs at least as many entries, because dblP_jcNRM indexes it
                                // with the same h.
                                for (int c = 0; c < f1.dblParaA[j].Length; c++)
                                {
                                    double a1 = 0.0;
                                    double a2 = 0.0;
                                    double a3 = 0.0;
                                    // a2 is the probability-weighted mean of D·a_h and a3 is the
                                    // weighted mean of its square. So a1 = a2² − a3 is minus the
                                    // variance of D·a over the categories.
                                    for (int h = 0; h < f1.dblParaA[j].Length; h++)
                                    {
                                        double P2 = 0;
                                        P2 = dblP_jcNRM(theta, j, h);
                                        a2 = a2 + ((D * f1.dblParaA[j][h]) * P2);
                                        a3 = a3 + ((D * f1.dblParaA[j][h]) * (D * f1.dblParaA[j][h]) * P2);
                                    }
                                    // a1 does not depend on c, so adding −a1·P_c over all
                                    // categories adds −a1 times the total probability, which is 1.
                                    // Each NRM item therefore contributes the variance of D·a.
                                    a1 = (a2 * a2) - a3;

                                    {
                                        double P1 = 0.0;
                                        double r0 = 0.0;
                                        P1 = dblP_jcNRM(theta, j, c);
                                        r0 = (-1 * a1 * P1);
                                        I = (I + r0);
                                    }

                                }
                            }
                        }
                    }

                    // Records the peak for TIFWindow_Loaded. It is updated on every redraw,
                    // including redraws from the Refresh button.
                    if (I > MaxYAxis)
                    {
                        MaxYAxis = I;

                    }
                    // Maps θ to x with the same pixel step as the ticks, and maps information to y
                    // at 350/YAxis pixels per unit. Values above YAxis land above y = 10.
                    polylineLine.Points.Add(new Point((Convert.ToSingle(theta - Convert.ToDouble(ThetaSBox.Text)) * (500 / intStepNum)) + 60f, Convert.ToSingle(360 - (I * (350.0 / YAxis)))));
                }

                GraphCanvas.Children.Add(polylineLine);
            }
            
            catch
            {
                System.Windows.MessageBox.Show(this, "Error !");
            }
        }

        //3PL 　正答確率　能力値θ、項目jの時
        public double dblP_jc3PL(double theta,int j)
        {
            // Computes the 3PL probability c + (1 − c)·logistic(D·a·(θ − b)) from the first slope
            // and first threshold. With c = 0 this is also the 2PL and 1PL curve, so all three
            // models share this one method.
            double dblX;
            dblX = f1.dblParaC[j] + (1.0 - f1.dblParaC[j]) * (1.0 / (1.0 + Math.Exp(-1.0 * D * (f1.dblParaA[j][0] * (theta - f1.dblParaB[j][0])))));
            return dblX;
        }

        //反応の確率
        public double dblP_jc(double theta,int j,int c)
        {
            // Graded-response category probability built from the boundary curves P*_k =
            // logistic(D·a·(θ − b_k)). Category 0 is 1 − P*_0, the top category (c equal to the
            // number of thresholds) is P*_(c−1), and a middle category is P*_(c−1) − P*_c. The
            // terms telescope, so the probabilities add to 1. Example: a = 1, D = 1, b = (−1, 1),
            // θ = 0 gives 0.269, 0.462, 0.269.
            double dblX=0.0;
            if (c == 0)
            {
                dblX = 1.0 - (1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c]))));
            }
            else if (c == f1.dblParaB[j].Length)
            {
                dblX = (1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1]))));
            }
            else
            {
                dblX = (1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])))) - (1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c]))));
            }
            return dblX;
        }

        /// <summary>
        /// Nominal-response probability of category c as a softmax: exp(D·a_c·θ + b_c) divided by
        /// the same expression summed over all categories. The values for one item and θ therefore
        /// add to 1; two categories with equal a and b get 0.5 each.
        /// </summary>
        public double dblP_jcNRM(double theta, int j, int c)
        {
            double a = 0.0;
            double r1 = 0.0;
            for (int h = 0; h < f1.dblParaA[j].Length; h++)
            {
                a = a + Math.Exp((D * f1.dblParaA[j][h] * theta) + f1.dblParaB[j][h]);
            }
            r1 = Math.Exp((D * f1.dblParaA[j][c] * theta) + f1.dblParaB[j][c]) / a;
            return r1;
        }

        //再描画
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Any value other than "Info" or "TCC" redraws nothing.
            if (strLineType == "Info")
            {
                LineInfo();
            }
            else if (strLineType == "TCC")
            {
                LineTestChar();
            }
        }

        //曲線の描く　テスト特性曲線
        private void LineTestChar()
        {
            // Uses the same error handling and plot geometry as LineInfo. The y axis here is not
            // user-scaled, so the Y-axis box and its caption are hidden.
            try
            {
                GraphCanvas.Children.Clear();

                //座標を描く
                Line axisLine;

                //X軸
                axisLine = new Line();
                axisLine.X1 = 50;
                axisLine.Y1 = 360;
                axisLine.X2 = 570;
                axisLine.Y2 = 360;
                axisLine.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(axisLine);

                //Y軸
                axisLine = new Line();
                axisLine.X1 = 50;
                axisLine.Y1 = 360;
                axisLine.X2 = 50;
                axisLine.Y2 = 10;
                axisLine.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(axisLine);

                YAxisBox.Visibility = Visibility.Hidden;
                YAxistextBlock.Visibility = Visibility.Hidden;

                // scoremax adds the threshold count of every used item, which is that item's
                // highest category score, making it the top of the expected-score axis. number
                // counts used items only when the minimum-value choice is "1", and is added to
                // every label as an offset.
                double scoremax = 0.0;//実測値の最大値
                double number = 0.0;//項目数
                for (int j = 0; j < f1.intAllItemNum; j++)
                {
                    if (f1.intUseItem[j] != 0)
                    {
                        if (Combo01Box.Text == "1")//正答分を足すか足さないか
                        {
                            scoremax = scoremax + f1.dblParaB[j].Length;
                            number = number + 1;
                        }
                        else
                        {
                            scoremax = scoremax + f1.dblParaB[j].Length;
                        }
                    }
                }

                //Y座標表示
                TextBlock YtextBlock = new TextBlock();
                for (int i = 0; i < 5; i++)
                {
                    axisLine = new Line();
                    axisLine.X1 = 50;
                    axisLine.Y1 = (i * 70) + 10;
                    axisLine.X2 = 55;
                    axisLine.Y2 = (i * 70) + 10;
                    axisLine.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(axisLine);

                    //実測値の最大値
                    string strData = "";
                    // Labels run from number + scoremax/5 up to number + scoremax in five equal
                    // steps. For example, 3 used items with 4 thresholds in total and choice "1"
                    // give 3.8, 4.6, 5.4, 6.2 and 7.0.
                    if ((scoremax / 5.0 * ((Convert.ToDouble(i) + 1.0)) + number) < 10.0)
                    {
                        strData = " " + (scoremax / 5.0 * ((Convert.ToDouble(i) + 1.0)) + number).ToString("0.0");
                    }
                    else
                    {
                        strData = (scoremax / 5.0 * ((Convert.ToDouble(i) + 1.0)) + number).ToString("0.0");
                    }

                    YtextBlock = new TextBlock();
                    YtextBlock.Text = strData;
                    YtextBlock.FontSize = 16;
                    Canvas.SetTop(YtextBlock, (i * -70) + 278);
                    Canvas.SetRight(YtextBlock, 568);
                    GraphCanvas.Children.Add(YtextBlock);
                }

                //出力データ　最小値
                if (number < 10)
                {
                    // The bottom label shows the offset instead of 0, so the example above shows
                    // 3.0. It is padded with a space below 10 like the other labels.
                    YtextBlock = new TextBlock();
                    YtextBlock.Text = " " + number.ToString("0.0");
                    YtextBlock.FontSize = 16;
                    Canvas.SetTop(YtextBlock, 350);
                    Canvas.SetRight(YtextBlock, 566);
                    GraphCanvas.Children.Add(YtextBlock);
                }
                else
                {
                    YtextBlock = new TextBlock();
                    YtextBlock.Text = number.ToString("0.0");
                    YtextBlock.FontSize = 16;
                    Canvas.SetTop(YtextBlock, 350);
                    Canvas.SetRight(YtextBlock, 566);
                    GraphCanvas.Children.Add(YtextBlock);
                }

                //X座標表示
                int scale = Convert.ToInt32(ThetaEBox.Text) - Convert.ToInt32(ThetaSBox.Text);//座標の最大値
                // Same tick spacing as LineInfo, so a start equal to the end divides by zero and
                // lands in the catch.
                for (int i = 0; i < scale + 1; i++)
                {
                    axisLine = new Line();
                    axisLine.X1 = (i * (500 / scale)) + 60;
                    axisLine.Y1 = 360;
                    axisLine.X2 = (i * (500 / scale)) + 60;
                    axisLine.Y2 = 355;
                    axisLine.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(axisLine);

                    TextBlock XtextBlock = new TextBlock();
                    XtextBlock.Text = Convert.ToString(Convert.ToInt32(ThetaSBox.Text) + i);
                    XtextBlock.FontSize = 16;
                    Canvas.SetTop(XtextBlock, 366);
                    Canvas.SetLeft(XtextBlock, (i * (500 / scale)) + 56);
                    GraphCanvas.Children.Add(XtextBlock);
                }

                //曲線を描く
                Polyline polylineLine;
                polylineLine = new Polyline();
                polylineLine.Stroke = System.Windows.Media.Brushes.Blue;

                //曲線の値を算出する
                double theta = 0.0;//能力値
                double P = 0.0;//正答確率
                double I = 0.0;//テスト得点

                for (theta = Convert.ToDouble(ThetaSBox.Text); theta < Convert.ToDouble(ThetaEBox.Text) + 0.1; theta = theta + 0.1)
                {//セッティングパネルで指定された数値の範囲をする
                    I = 0;
                    for (int j = 0; j < f1.intAllItemNum; j++)
                    {
                        if (f1.intUseItem[j] != 0)
                        {
                            // For a dichotomous item, the expected score is the probability of a
                            // correct answer.
                            if (f1.strModel[j] == "1PL" || f1.strModel[j] == "2PL" || f1.strModel[j] == "3PL")
                            {
                                double Info = 0.0;
                                P = dblP_jc3PL(theta, j);
                                Info = P;
                                I = I + (Info);
                            }
                            else if (f1.strModel[j] == "GRM" || f1.strModel[j] == "GRMA")
                            {
                                // For a graded item, the expected score is the sum of each
                                // category score times its probability. The probabilities 0.269,
                                // 0.462, 0.269 above give 0·0.269 + 1·0.462 + 2·0.269 = 1.0.
                                for (int c = 0; c < f1.dblParaB[j].Length + 1; c++)
                                {
                                    double Info = 0.0;
                                    double resultP = 0.0;
                                    resultP = dblP_jc(theta, j, c);//反応kを取る確率
                                                                   //P0から P m迄確率計算
                                    Info = c * resultP;//期待得点
                                    I = I + (Info);
                                }
                            }
                        }
                    }

                    // Scales the expected score so that scoremax reaches y = 10, matching the top
                    // label.
                    polylineLine.Points.Add(new Point((Convert.ToSingle(theta - Convert.ToDouble(ThetaSBox.Text)) * (500 / scale)) + 60f, Convert.ToSingle(360 - I * (350.0 / scoremax))));
                }

                GraphCanvas.Children.Add(polylineLine);
            }

            catch
            {
                System.Windows.MessageBox.Show(this, "Error !");
            }
        }

        //切り替えボタン
        private void ChangeGraphButton_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle swaps the captions and the output file name, shows the minimum-value
            // selector only in TCC mode, hides any earlier completion message and redraws at once.
            if (strLineType == "Info")
            {
                strLineType = "TCC";
                if (intLang == 0)
                {
                    LinetextBlock.Text = "Test Characteristic \r\n curve";
                    textBlock1.Text = "File name is \"TCC.csv\".";
                }
                else
                {
                    LinetextBlock.Text = "テスト特性曲線";
                    textBlock1.Text = "ファイル名は TCC.csv になります。";
                }
                Data01textBlock.Visibility = Visibility.Visible;
                Combo01Box.Visibility = Visibility.Visible;
                FinishtextBlock.Visibility = Visibility.Hidden;
                LineTestChar();
            }
            else if (strLineType == "TCC")
            {
                strLineType = "Info";
                if (intLang == 0)
                {
                    LinetextBlock.Text = "Test Information \r\n curve";
                    textBlock1.Text = "File name is \"TestInfo.csv\".";
                }
                else
                {
                    LinetextBlock.Text = "テスト情報曲線";
                    textBlock1.Text = "ファイル名は TestInfo.csv になります。";
                }
                Data01textBlock.Visibility = Visibility.Hidden;
                Combo01Box.Visibility = Visibility.Hidden;
                FinishtextBlock.Visibility = Visibility.Hidden;
                LineInfo();
            }
        }

        //CSVファイル出力
        private void CSVOutButton_Click(object sender, RoutedEventArgs e)
        {
            // The chosen writer overwrites its file. Any exception, such as an unwritable path or
            // bad θ text, shows "Error !" and leaves the completion message hidden.
            try
            {
                if (strLineType == "Info")
                {
                    OutFileName = OutFileName + "TestInfo.csv";
                    OutTIF_File();
                }
                else if (strLineType == "TCC")
                {
                    OutFileName = OutFileName + "TCC.csv";
                    OutTCC_File();
                }
                FinishtextBlock.Visibility = Visibility.Visible;
            }
            catch
            {
                System.Windows.MessageBox.Show(this, "Error !");
            }
            // Runs even after a failure. It trims OutFileName back to the text up to its last
            // backslash, so the next click appends to the folder again; dir\TCC.csv becomes dir\.
            // With no backslash, srt is −1 and the whole string is removed.
            string s = OutFileName;
            int srt = s.LastIndexOf("\\");
            int end = s.Length - srt;
            OutFileName = s.Remove(srt + 1, end - 1);
        }

        //ファイル出力
        public void OutTIF_File()
        {//出力

            //設定データ
            double dblStepNum = 0.1;
            // The CSV step comes from the interval selector's index: 0.1, 0.01 or 0.001, with 0.1
            // for any other index.
            if (ThetaIntervalBox.SelectedIndex == 0)
            {
                dblStepNum = 0.1;
            }
            else if (ThetaIntervalBox.SelectedIndex == 1)
            {
                dblStepNum = 0.01;
            }
            else if (ThetaIntervalBox.SelectedIndex == 2)
            {
                dblStepNum = 0.001;
            }

            // Overwrites any existing file (append is false) and writes Shift-JIS text with CRLF
            // line endings.
            using (StreamWriter sw = new StreamWriter(OutFileName, false, System.Text.Encoding.GetEncoding("Shift-JIS")))
            {
                //結果出力 
                string strLine = "";
                //ヘッダー
                sw.Write("  \"THETA\",  \"TestInformation\"" + "\r\n");

                //曲線の値を算出する
                double theta = 0.0;//能力値
                double P = 0.0;//正答確率
                double I = 0.0;//テスト情報量

                // Computes the same information sums as LineInfo, at the chosen step. The bound
                // end + step keeps the end value in range despite rounding in the additions.
                for (theta = Convert.ToDouble(ThetaSBox.Text); theta < Convert.ToDouble(ThetaEBox.Text) + (dblStepNum); theta = theta + (dblStepNum))
                {//セッティングパネルで指定された数値の範囲をする
                    I = 0;
                    for (int j = 0; j < f1.intAllItemNum; j++)
                    {
                        if (f1.intUseItem[j] != 0)
                        {
                            if (f1.strModel[j] == "1PL" || f1.strModel[j] == "2PL" || f1.strModel[j] == "3PL")
                            {
                                double Info = 0.0;
                                P = dblP_jc3PL(theta, j);
                                Info = ((D * f1.dblParaA[j][0]) * (D * f1.dblParaA[j][0])) * ((P - f1.dblParaC[j]) * (P - f1.dblParaC[j]) * (1.0 - P) / (P * (1.0 - f1.dblParaC[j]) * (1.0 - f1.dblParaC[j])));
                                I = I + (Info);
                            }
                            else if (f1.strModel[j] == "GRM" || f1.strModel[j] == "GRMA")
                            {
                                for (int c = 0; c < f1.dblParaB[j].Length + 1; c++)
                                {
                                    double Info = 0.0;
                                    double resultP = 0.0;
                                    double r1 = 0.0, r2 = 0.0;
                                    resultP = dblP_jc(theta, j, c);//反応kを取る確率
                                                                   //P0から P m迄確率計算
                                    if (c == 0)
                                    {
                                        r1 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
                                        r2 = 1;
                                    }
                                    else if (c == f1.dblParaB[j].Length)
                                    {
                                        r1 = 0;
                                        r2 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])));
                                    }
                                    else
                                    {
                                        r1 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
                                        r2 = 1.0 / (1.0 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])));
                                    }
                                    Info = ((D * f1.dblParaA[j][0]) * (r2 * (1.0 - r2) - r1 * (1 - r1))) * ((D * f1.dblParaA[j][0]) * (r2 * (1.0 - r2) - r1 * (1 - r1)));//テスト情報量
                                    I = I + (Info / resultP);
                                }
                            }
                            else if (f1.strModel[j] == "NRM")
                            {
                                for (int c = 0; c < f1.dblParaA[j].Length; c++)
                                {
                                    double a1 = 0.0;
                                    double a2 = 0.0;
                                    double a3 = 0.0;
                                    for (int h = 0; h < f1.dblParaA[j].Length; h++)
                                    {
                                        double P2 = 0;
                                        P2 = dblP_jcNRM(theta, j, h);
                                        a2 = a2 + ((D * f1.dblParaA[j][h]) * P2);
                                        a3 = a3 + ((D * f1.dblParaA[j][h]) * (D * f1.dblParaA[j][h]) * P2);
                                    }
                                    a1 = (a2 * a2) - a3;

                                    {
                                        double P1 = 0.0;
                                        double r0 = 0.0;
                                        P1 = dblP_jcNRM(theta, j, c);
                                        r0 = (-1 * a1 * P1);
                                        I = (I + r0);
                                    }

                                }
                            }
                        }
                    }

                    {
                        // Each row holds θ and the value, each right-aligned in 10 characters with
                        // five decimals; for example, θ = −3 prints as "  -3.00000".
                        strLine = string.Format("{0,10:f5},{1,10:f5}", theta, I);
                        sw.Write(strLine + "\r\n");
                    }

                }
            }
        }

        //ファイル出力
        public void OutTCC_File()
        {//出力

            //設定データ
            double dblStepNum = 0.1;
            // Same step selection as OutTIF_File.
            if (ThetaIntervalBox.SelectedIndex == 0)
            {
                dblStepNum = 0.1;
            }
            else if (ThetaIntervalBox.SelectedIndex == 1)
            {
                dblStepNum = 0.01;
            }
            else if (ThetaIntervalBox.SelectedIndex == 2)
            {
                dblStepNum = 0.001;
            }

            using (StreamWriter sw = new StreamWriter(OutFileName, false, System.Text.Encoding.GetEncoding("Shift-JIS")))
            {
                //結果出力 
                string strLine = "";//保存ファイルの行の内容を入れておくための文字列
                //ヘッダー
                sw.Write("  \"THETA\",  \"TestScore\"" + "\r\n");

                //曲線の値を算出する
                double theta = 0.0;//能力値
                double I = 0.0;//テスト得点

                for (theta = Convert.ToDouble(ThetaSBox.Text); theta < Convert.ToDouble(ThetaEBox.Text) + (dblStepNum); theta = theta + (dblStepNum))
                {//セッティングパネルで指定された数値の範囲をする
                    I = 0;
                    for (int j = 0; j < f1.intAllItemNum; j++)
                    {
                        if (f1.intUseItem[j] != 0)
                        {
                            // Unlike the graph, the file adds the one-point offset per used item
                            // into the value itself when the choice is "1". The rows therefore
                            // match the graph's shifted labels.
                            if (Combo01Box.Text == "1")//正答分を足すか足さないか
                            {
                                I = I + 1;
                            }
                            // Every model other than 1PL, 2PL and 3PL takes the graded
                            // expected-score path below. NRM items do not reach it, since this
                            // writer runs only in TCC mode, whose switch is hidden when any NRM
                            // item exists.
                            if (f1.strModel[j] == "1PL" || f1.strModel[j] == "2PL" || f1.strModel[j] == "3PL")
                            {
                                I = I + dblP_jc3PL(theta, j);
                            }
                            else for (int c = 0; c < f1.dblParaB[j].Length + 1; c++)
                            {
                                double Info = 0.0;
                                double resultP = 0.0;
                                resultP = dblP_jc(theta, j, c);//反応kを取る確率
                                Info = c * resultP;//期待得点
                                I = I + (Info);
                            }

                        }
                    }
                    {
                        strLine = string.Format("{0,10:f5},{1,10:f5}", theta, I);
                        sw.Write(strLine + "\r\n");
                    }
                }
            }
        }

    }
}
