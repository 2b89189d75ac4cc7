/*
 * Draws the category response curves of one item at a time on a canvas, using slope and intercept
 * arrays held by the parent Para1 window (f1). The caller must pass f1 through setParent and set D
 * and intLang before the window loads, because the Loaded handler draws at once. LineGraph does
 * all drawing and calls dblP_jcNRM to get the probability of each category at each theta. The Prev
 * and Next buttons move NowItemNum around the item list and redraw. The direction button negates
 * slopes and prior values inside f1 itself, so the change is shared with the parent, and then
 * redraws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace EasyEstimation
{
    public partial class Para3 : Window
    {
        //メインウィンドウからの受け取り
        public double D = 1.0;

        /// <summary>
        /// Index of the item being shown, used with f1.dblParaA, f1.dblParaG and f1.strItemID; Prev
        /// and Next wrap it to stay within strItemID.
        /// </summary>
        public int NowItemNum;
        public bool booGraph; //インタラクティブ経験曲線の時に使用

        public int intLang;   //0:英語 1:日本語

        //メインウィンドウのインスタンス
        Para1 f1;

        public Para3()
        {
            InitializeComponent();
        }

        //親ウィンドウの登録
        public void setParent(Para1 parent)
        {
            // Must be called before the window loads, since LineGraph and dblP_jcNRM read f1; if
            // f1 is null, the draw in Loaded fails and only the "Error !" box appears.
            f1 = parent;
        }

        //「終了」ボタンクリック
        void End_button_Click(object sender, RoutedEventArgs e)
        {
            //親ウィンドウを再表示し、閉じる
            this.Owner.Show();
            // The parent is shown again before this window closes, so Owner must have been set by
            // whoever opened it.
            this.Close();
        }

        //「Thetaの方向」ウィンドウ読み込み時
        void DirecTheta_Loaded(object sender, RoutedEventArgs e)
        {
            //2010/09/22
            if (intLang == 0)
            {
                this.Title = "Theta Direction";
                PrevItemButton.Content = "<-  Pre";
                NextItemButton.Content = "Next  ->";
                RefreshButton.Content = "Refresh";
            }
            else
            {
                this.Title = "Thetaの方向";
                PrevItemButton.Content = "<-  前";
                NextItemButton.Content = "次  ->";
                RefreshButton.Content = "再描画";
            }

            // Every load starts from the first item, whatever was shown last time.
            NowItemNum = 0;
            //特性曲線描画
            LineGraph();

            // This is an exact double comparison: only the literal 1.702 gets its own label, and
            // any other D is labelled 1.0.
            if (D == 1.702)
            {
                ConstDText.Text = "Const. D=1.702";
            }
            else
            {
                ConstDText.Text = "Const. D=1.0";
            }

        }

        //グラフメソッド
        void LineGraph()
        {
            // Any exception is caught here and reported with one generic message, leaving whatever
            // was drawn so far on the canvas. Causes include theta boxes that are not integers,
            // equal start and end theta (integer division by zero), or a missing f1.
            try
            {
                //いったんグラフをクリアする
                GraphCanvas.Children.Clear();

                // Plot frame: the x axis is at y=360 and the y axis at x=50. Probability p is
                // mapped to y = 360 - 350p, so p=0 lies on the axis and p=1 at y=10.
                Line line = new Line();
                line.X1 = 50;
                line.Y1 = 360;
                line.X2 = 570;
                line.Y2 = 360;
                line.Stroke = Brushes.Black;
                GraphCanvas.Children.Add(line);

                line = new Line();
                line.X1 = 50;
                line.Y1 = 360;
                line.X2 = 50;
                line.Y2 = 10;
                line.Stroke = Brushes.Black;
                GraphCanvas.Children.Add(line);

                /*2010/09/22 D=1.0のときに横軸50%が見にくかったのを修正*/
                line = new Line();
                // Dashed 50% guide at y=185, which is 360 - 350*0.5.
                line.StrokeDashArray = new DoubleCollection() { 2, 2 };//破線
                line.Stroke = Brushes.Black;
                line.X1 = 50;
                line.Y1 = 185;
                line.X2 = 550;
                line.Y2 = 185;
                GraphCanvas.Children.Add(line);

                //縦軸のメモリ
                TextBlock tb = new TextBlock();
                // Ticks fall at y=10, 80, 150, 220, 290, which is 100% down to 20%. The labels run
                // the other way: i=0 puts "20%" at top 282 beside the y=290 tick, and i=4 puts
                // "100%" at top 2 beside y=10.
                for (int i = 0; i < 5; i++)
                {
                    line = new Line();
                    line.X1 = 50;
                    line.Y1 = i * 70 + 10;
                    line.X2 = 55;
                    line.Y2 = i * 70 + 10;
                    line.Stroke = Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    string strtmp = "";
                    strtmp = Convert.ToString((i + 1) * 20) + "%";

                    tb = new TextBlock();
                    tb.Text = strtmp;
                    tb.FontSize = 16;
                    tb.FontFamily = new FontFamily("Segoe UI");
                    Canvas.SetTop(tb, i * -70 + 282);
                    Canvas.SetLeft(tb, 4);
                    GraphCanvas.Children.Add(tb);
                }

                //横軸のメモリ
                int intDif;
                // Whole-number theta range. For start -3 and end 3, intDif=6, and integer division
                // gives a spacing of 500/6=83, so ticks fall at x=60, 143, ..., 558.
                intDif = Convert.ToInt32(this.ThetaEBox.Text) - Convert.ToInt32(this.ThetaSBox.Text);
                for (int i = 0; i < intDif + 1; i++)
                {
                    line = new Line();
                    // Tick x is 60 + i*(500/intDif), the same integer spacing the curves use
                    // below, so the curves line up with the tick labels.
                    line.X1 = (Convert.ToSingle(i * (500 / intDif)) + 60);
                    line.Y1 = 360;
                    line.X2 = (Convert.ToSingle(i * (500 / intDif)) + 60);
                    line.Y2 = 355;
                    line.Stroke = Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    string strtmp = "";
                    strtmp = Convert.ToString(Convert.ToInt32(this.ThetaSBox.Text) + i);

                    tb = new TextBlock();
                    tb.Text = strtmp;
                    tb.FontSize = 16;
                    tb.FontFamily = new FontFamily("Segoe UI");
                    // Each label is shifted 7 px left of its tick to roughly centre it.
                    Canvas.SetLeft(tb, (Convert.ToSingle(i * (500 / intDif)) + 53));
                    Canvas.SetTop(tb, 370);
                    GraphCanvas.Children.Add(tb);
                }

                //category部分のグラフ描画
                for (int i = 0; i < f1.dblParaG[NowItemNum].Length; i++)
                {
                    // One legend entry and one curve per category; the number of categories comes
                    // from the length of this item's intercept array.
                    line = new Line();
                    line.Stroke = Brushes.Blue;
                    Polyline polyline = new Polyline();
                    polyline.Stroke = Brushes.Blue;
                    string strCategory = "Category" + (i + 1).ToString();

                    tb = new TextBlock();
                    tb.Text = strCategory;
                    tb.FontSize = 16;
                    tb.FontFamily = new FontFamily("Segoe UI");

                    // Categories 0–4 get solid blue, green, gold, hot pink and red. Categories 5–8
                    // reuse blue, green, gold and hot pink dashed. Categories 9 and up keep the
                    // solid blue set above.
                    switch (i)
                    {
                        case (0):
                            {
                                line.Stroke = Brushes.Blue;
                                polyline.Stroke = Brushes.Blue;
                                tb.Foreground = new SolidColorBrush(Colors.Blue);
                                break;
                            }
                        case (1):
                            {
                                line.Stroke = Brushes.Green;
                                polyline.Stroke = Brushes.Green;
                                tb.Foreground = new SolidColorBrush(Colors.Green);
                                break;
                            }
                        case (2):
                            {
                                line.Stroke = Brushes.Gold;
                                polyline.Stroke = Brushes.Gold;
                                tb.Foreground = new SolidColorBrush(Colors.Gold);
                                break;
                            }
                        case (3):
                            {
                                line.Stroke = Brushes.HotPink;
                                polyline.Stroke = Brushes.HotPink;
                                tb.Foreground = new SolidColorBrush(Colors.HotPink);
                                break;
                            }
                        case (4):
                            {
                                line.Stroke = Brushes.Red;
                                polyline.Stroke = Brushes.Red;
                                tb.Foreground = new SolidColorBrush(Colors.Red);
                                break;
                            }
                        case (5):
                            {
                                line.Stroke = Brushes.Blue;
                                line.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                polyline.Stroke = Brushes.Blue;
                                polyline.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                tb.Foreground = new SolidColorBrush(Colors.Blue);
                                break;
                            }
                        case (6):
                            {
                                line.Stroke = Brushes.Green;
                                line.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                polyline.Stroke = Brushes.Green;
                                polyline.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                tb.Foreground = new SolidColorBrush(Colors.Green);
                                break;
                            }
                        case (7):
                            {
                                line.Stroke = Brushes.Gold;
                                line.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                polyline.Stroke = Brushes.Gold;
                                polyline.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                tb.Foreground = new SolidColorBrush(Colors.Gold);
                                break;
                            }
                        case (8):
                            {
                                line.Stroke = Brushes.HotPink;
                                line.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                polyline.Stroke = Brushes.HotPink;
                                polyline.StrokeDashArray = new DoubleCollection() { 2, 2 };
                                tb.Foreground = new SolidColorBrush(Colors.HotPink);
                                break;
                            }

                    }
                    // Legend rows are spaced 20 px apart, with a 20 px colour swatch drawn at the
                    // text's mid-height (y = 28 + 20i).
                    Canvas.SetLeft(tb, 500);
                    Canvas.SetTop(tb, Convert.ToSingle(20 + 20 * i));
                    GraphCanvas.Children.Add(tb);

                    line.X1 = 472;
                    line.Y1 = (28 + 20 * i);
                    line.X2 = 492;
                    line.Y2 = (28 + 20 * i);
                    GraphCanvas.Children.Add(line);

                    //最初の点
                    polyline.Points.Add(new Point(60, Convert.ToSingle(360 - dblP_jcNRM(Convert.ToDouble(ThetaSBox.Text), NowItemNum, i) * 350)));

                    //最初の点以外
                    for (double j = Convert.ToDouble(this.ThetaSBox.Text); j < Convert.ToDouble(this.ThetaEBox.Text) + 0.1; j = j + 0.1)
                    {
                        // Theta advances from start in steps of 0.1 until it passes end + 0.1, so
                        // end is included despite floating-point drift. The first iteration equals
                        // start exactly and is skipped, because that point was already added.
                        double dblY1;
                        dblY1 = dblP_jcNRM(j, NowItemNum, i);
                        if (j > Convert.ToDouble(this.ThetaSBox.Text))
                        {
                            // x = (theta - start)*(500/intDif) + 60. With start -3 and spacing 83,
                            // theta -2.9 lands near x=68.3. y uses the same 360 - 350p mapping as
                            // the axis.
                            polyline.Points.Add(new Point(Convert.ToSingle(j - Convert.ToDouble(this.ThetaSBox.Text)) * (500 / intDif) + 60, Convert.ToSingle(360 - dblY1 * 350)));
                        }
                    }

                    GraphCanvas.Children.Add(polyline);

                }

                // Shows the ID of the item now plotted.
                ItemIDtextBlock.Text = f1.strItemID[NowItemNum];

            }
            catch
            {
                MessageBox.Show(this, "Error !");
            }
        }

        //確率計算メソッド
        public double dblP_jcNRM(double theta, int j, int c)
        {
            // Probability of category c of item j at theta: exp(D*a_c*theta + g_c) divided by the
            // sum of that term over all categories. For a={1,-1}, g={0,0}, D=1: at theta=0 each
            // term is 1, so p=0.5; at theta=1, p0 = 2.718/(2.718+0.368) ≈ 0.881. Very large
            // exponents overflow to Infinity and give NaN.
            double pwork = 0;

            // The sum walks the slope array but also indexes the intercept array, so dblParaG[j]
            // must be at least as long as dblParaA[j].
            for (int k = 0; k < f1.dblParaA[j].Length; k++)
            {
                pwork = pwork + Math.Exp(D * f1.dblParaA[j][k] * theta + f1.dblParaG[j][k]);
            }

            pwork = Math.Exp(D * f1.dblParaA[j][c] * theta + f1.dblParaG[j][c]) / pwork;

            return pwork;
        }


        //「前」ボタンクリック
        void PrevItemButton_Click(object sender, RoutedEventArgs e)
        {
            NowItemNum--;
            // Stepping back from the first item wraps to the last.
            if (NowItemNum < 0)
            {
                NowItemNum = f1.strItemID.Length - 1;
            }
            LineGraph();
        }

        //「再描画」ボタンクリック
        void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            //特性曲線描画
            LineGraph();
        }

        //「次」ボタンクリック
        void NextItemButton_Click(object sender, RoutedEventArgs e)
        {
            NowItemNum++;
            // Stepping past the last item wraps to the first.
            if (NowItemNum > f1.strItemID.Length - 1)
            {
                NowItemNum = 0;
            }
            LineGraph();
        }

        /// <summary>
        /// Because a term depends on a*theta, negating every slope of an item mirrors each of its
        /// curves about theta=0: the new p(theta) equals the old p(-theta). Only items whose
        /// intUseItem entry is nonzero are flipped, and pressing the button again restores the
        /// signs. The arrays belong to f1, so other code that reads them sees the change.
        /// </summary>
        void ChangeDirecButton_Click(object sender, RoutedEventArgs e)
        {
            //パラメータ群Aと事前分布の符号を反転する
            for (int j = 0; j < f1.intAllItemNum; j++)
            {
                if (f1.intUseItem[j] != 0)
                {
                    for (int k = 0; k < f1.dblParaA[j].Length; k++)
                    {
                        f1.dblParaA[j][k] = -1 * f1.dblParaA[j][k];
                    }
                }
            }

            // Every group by quadrature-point entry of the prior is negated, with bounds taken
            // from f1.intGroupNum and f1.intQuadNum.
            for (int g = 0; g < f1.intGroupNum; g++)
            {
                for (int q = 0; q < f1.intQuadNum; q++)
                {
                    f1.dblPreDist[g, q] = -1 * f1.dblPreDist[g, q];
                }
            }

            //特性曲線描画
            LineGraph();
        }
    }
}
