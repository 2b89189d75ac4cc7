/*
 * Plots the response-probability curves of one test item at a time, using item parameters held by
 * the parent Info1 window, and writes those curves to CSV files. The caller must pass f1 through
 * setParent before the window loads, because Loaded and every drawing and export path read f1's
 * arrays: strModel picks the model, dblParaA, dblParaB and dblParaC hold the parameters, and
 * strItemID names the items. LineGraph redraws the canvas for NowItemNum, which the Prev/Next
 * buttons move around a ring. By model it calls dblP_jc3PL for 1PL/2PL/3PL, dblP_jc for GRM/GRMA
 * and dblP_jcNRM for NRM. The CSV button first shows Info3 as a modal dialog, then calls
 * OutICC_File for each item flagged in intUseItem, building each path from the OutFileName prefix.
 * The export samples the same functions over the ThetaSBox..ThetaEBox range at the step chosen in
 * ThetaIntervalBox.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EasyEstimation
{
    /// <summary>
    /// 項目特性曲線の表示
    /// </summary>

    public partial class Info2 : Window
    {
        /// <summary>
        /// Parent window that supplies every model name, parameter and item ID. It is set only
        /// through setParent and is null until then.
        /// </summary>
        private Info1 f1; //親ページ
        /// <summary>
        /// Index of the item shown, into f1's per-item arrays. The Prev/Next handlers keep it in
        /// 0..strItemID.Length-1 by wrapping at both ends.
        /// </summary>
        public int NowItemNum;
        /// <summary>
        /// Path prefix for CSV export. CSVOutButton_Click appends an item ID and ".csv" for each
        /// file, then cuts it back to everything up to and including the last backslash.
        /// </summary>
        public string OutFileName;
        /// <summary>
        /// Scaling constant multiplied into every logistic and nominal exponent. The Loaded handler
        /// labels it 1.702 only on exact equality with 1.702 and shows 1.0 for any other value.
        /// </summary>
        public double D = 1.0;
        /// <summary>
        /// 0 selects English captions in the Loaded handler and any other value selects Japanese.
        /// It is passed on unchanged to Info3.
        /// </summary>
        public int intLang; //言語

        public Info2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the window loads: ICCWindow_Loaded reads f1.strModel outside any try
        /// block, so a null f1 throws there.
        /// </summary>
        public void setParent(Info1 parent)
        {
            this.f1 = parent;
        }

        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            // Owner must have been set by whoever opened this window, or this line throws before
            // the window closes.
            this.Owner.Show();
            Close();
        }

        private void ICCWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 makes 0.1 the default CSV theta step (see OutICC_File).
            this.ThetaIntervalBox.SelectedIndex = 0;
            // Only captions change with the language. Category legend texts in LineGraph and CSV
            // headers stay in English either way.
            if (intLang == 0)
            {
                Title = "Item Characteristic Curve";
                PrevItemButton.Content = "<-  Pre";
                NextItemButton.Content = "Next  ->";
                CSVOutButton.Content = "Output CSV file";
                RefreshButton.Content = "Refresh";
                FinishtextBlock.Text = "Output Completed !";
            }
            else
            {
                Title = "項目特性曲線";
                PrevItemButton.Content = "<-  前";
                NextItemButton.Content = "次  ->";
                CSVOutButton.Content = "CSVファイルに書き出し";
                RefreshButton.Content = "再描画";
                FinishtextBlock.Text = "出力　完了 !";
            }
            //first
            NowItemNum = 0;
            // Hides a completion message left over from an earlier export, as the Prev/Next
            // handlers also do.
            FinishtextBlock.Visibility = System.Windows.Visibility.Collapsed;
            // Unlike LineGraph, this line runs outside a try block, so an empty strModel array
            // throws here.
            ItemModelBlock.Text = f1.strModel[NowItemNum];
            // Draws item 0 with whatever theta bounds the boxes hold at load time.
            LineGraph();
            // Exact double comparison: a value such as 1.7 is still labelled D=1.0 even though the
            // curves use 1.7.
            if (D == 1.702)
            {
                ConstDText.Text = "Const. D=1.702";
            }
            else
            {
                ConstDText.Text = "Const. D=1.0";
            }
        }

        //グラフ
        private void LineGraph()
        {
            // Any failure inside ends in a generic "Error !" box and leaves the canvas partly
            // drawn. Failures include non-numeric theta bounds, equal bounds (division by zero in
            // 500 / scaleTotal) and an index past a parameter array.
            try
            {
                // Drops the previous item's shapes so each call starts from a blank canvas.
                GraphCanvas.Children.Clear();

                // The plot spans x 50..570, with y 360 for probability 0 up to y 10 for
                // probability 1. Curves map probability p to y = 360 - 350p.
                Line line = new Line();
                line.X1 = 50; //横軸
                line.Y1 = 360;
                line.X2 = 570;
                line.Y2 = 360;
                line.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(line);

                line = new Line();
                line.X1 = 50; //縦軸
                line.Y1 = 360;
                line.X2 = 50;
                line.Y2 = 10;
                line.Stroke = System.Windows.Media.Brushes.Black;
                GraphCanvas.Children.Add(line);

                // Dashed guide at y 185 = 360 - 350 × 0.5, the 50% level, drawn across the 500 px
                // theta width.
                line = new Line();
                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                line.Stroke = System.Windows.Media.Brushes.Black;
                line.X1 = 50; //Mean
                line.Y1 = 185;
                line.X2 = 50 + 500;
                line.Y2 = 185;
                GraphCanvas.Children.Add(line);

                TextBlock backTitle = new TextBlock();
                // Ticks sit at y 10, 80, 150, 220 and 290, which are 100% down to 20%. Labels run
                // the other way, 20% at top 282 up to 100% at top 2, each 8 px above the tick for
                // its value. Tick i and label i therefore belong to different levels, but the set
                // matches.
                for (int i = 0; i < 5; i++) //Probability
                {
                    line = new Line();
                    line.X1 = 50;
                    line.Y1 = i * 70 + 10;
                    line.X2 = 55;
                    line.Y2 = i * 70 + 10;
                    line.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    //50
                    //10,80,150,220,290

                    string strtmp = "";
                    strtmp = System.Convert.ToString(20 * (i + 1)) + "%";
                    backTitle = new TextBlock();
                    backTitle.Text = strtmp;
                    backTitle.FontSize = 16;
                    backTitle.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
                    Canvas.SetTop(backTitle, i * -70 + 282);
                    Canvas.SetLeft(backTitle, 4);
                    GraphCanvas.Children.Add(backTitle);
                }
                //theta 
                int scaleTotal = System.Convert.ToInt32(ThetaEBox.Text) - System.Convert.ToInt32(ThetaSBox.Text);
                for (int i = 0; i < scaleTotal + 1; i++) //theta
                {
                    line = new Line();
                    // 500 / scaleTotal is integer division, so the pixel step is truncated. For 8
                    // steps it is 62 px, putting ticks at x 60, 122, … 556.
                    line.X1 = (System.Convert.ToSingle(i * (500 / scaleTotal)) + 60);
                    line.Y1 = 360;
                    line.X2 = (System.Convert.ToSingle(i * (500 / scaleTotal)) + 60);
                    line.Y2 = 355;
                    line.Stroke = System.Windows.Media.Brushes.Black;
                    GraphCanvas.Children.Add(line);

                    string strtmp = "";
                    // Each tick is labelled with the start bound plus its step count.
                    strtmp = System.Convert.ToString(System.Convert.ToInt32(ThetaSBox.Text) + i);
                    backTitle = new TextBlock();
                    backTitle.Text = strtmp;
                    backTitle.FontSize = 16;
                    backTitle.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
                    Canvas.SetLeft(backTitle, System.Convert.ToSingle(i * (500 / scaleTotal)) + 53);
                    Canvas.SetTop(backTitle, 370);
                    GraphCanvas.Children.Add(backTitle);
                }
                // All three dichotomous model names share one formula; the parameter values stored
                // in f1 decide the curve's shape.
                if (f1.strModel[NowItemNum] == "1PL" || f1.strModel[NowItemNum] == "2PL" || f1.strModel[NowItemNum] == "3PL")
                {
                    Polyline polyline = new Polyline();
                    polyline.Stroke = System.Windows.Media.Brushes.Blue;
                    // Theta advances by 0.1. The + 0.1 margin on the bound lets the last sample
                    // count, since repeated addition of 0.1 drifts slightly from the exact end
                    // value.
                    for (double k = System.Convert.ToDouble(ThetaSBox.Text); k < System.Convert.ToDouble(ThetaEBox.Text) + 0.1; k += 0.1)
                    {
                        double dblPt = 0;
                        dblPt = dblP_jc3PL(k, NowItemNum);
                        // Only the exact start value fails this test, so the drawn curve begins
                        // one step (0.1) past the start bound.
                        if (k > System.Convert.ToDouble(ThetaSBox.Text))
                        {
                            // x = (theta - start) × pixel step + 60, the same mapping as the theta
                            // ticks, and y = 360 - 350p. Example for range -4..4 at theta 0 with p
                            // 0.5: x = 4 × 62 + 60 = 308, y = 185.
                            polyline.Points.Add(new Point(System.Convert.ToSingle(k - System.Convert.ToDouble(ThetaSBox.Text)) * (500 / scaleTotal) + 60,
                                System.Convert.ToSingle(360 - dblPt * 350)));
                        }
                    }
                    GraphCanvas.Children.Add(polyline);
                }
                else if (f1.strModel[NowItemNum] == "GRM" || f1.strModel[NowItemNum] == "GRMA")
                {
                    // A graded item has one threshold per category boundary, so it has thresholds
                    // + 1 categories: 2 thresholds draw 3 curves.
                    for (int c = 0; c < f1.dblParaB[NowItemNum].Length + 1; c++)
                    {
                        // Each category gets a legend text, a short legend line and a curve, all
                        // sharing one style.
                        line = new Line();
                        line.Stroke = System.Windows.Media.Brushes.Blue;
                        Polyline polyline = new Polyline();
                        polyline.Stroke = System.Windows.Media.Brushes.Blue;
                        string strtmp = "Category" + (c + 1).ToString();
                        backTitle = new TextBlock();
                        backTitle.Text = strtmp;
                        backTitle.FontSize = 16;
                        backTitle.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
                        // Colours cycle blue, green, gold, hot pink and red. Categories 1–5 are
                        // solid, 6–10 dashed and 11–15 thick, and 16 is thick dark blue. Any later
                        // category keeps the plain blue set above.
                        switch (c)
                        {
                            case 0:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 1:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 2:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 3:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 4:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 5:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 6:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 7:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 8:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 9:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 10:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 11:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 12:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 13:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 14:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 15:
                                line.Stroke = System.Windows.Media.Brushes.DarkBlue;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.DarkBlue;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                                break;
                        }
                        // Legend rows stack 20 px apart from top 20 near the right edge of the
                        // plot. The sample line at y 28 + 20c sits beside its text.
                        Canvas.SetLeft(backTitle, 500);
                        Canvas.SetTop(backTitle, System.Convert.ToSingle(20 + 20 * c));
                        GraphCanvas.Children.Add(backTitle);
                        //凡例座標
                        line.X1 = 472;
                        line.Y1 = 28 + 20 * c;
                        line.X2 = 492;
                        line.Y2 = 28 + 20 * c;
                        GraphCanvas.Children.Add(line);

                        // Unlike the dichotomous branch, this loop keeps the start point, so
                        // graded curves begin exactly at the start bound.
                        for (double i = System.Convert.ToDouble(ThetaSBox.Text); i < System.Convert.ToDouble(ThetaEBox.Text) + 0.1; i += 0.1)
                        {
                            double dblPt = 0;
                            // c runs up to the threshold count, which dblP_jc treats as the top
                            // category.
                            dblPt = dblP_jc(i, NowItemNum, c);
                            polyline.Points.Add(new Point(System.Convert.ToSingle(i - System.Convert.ToDouble(ThetaSBox.Text)) * (500 / scaleTotal) + 60,
                                System.Convert.ToSingle(360 - dblPt * 350)));
                        }
                        GraphCanvas.Children.Add(polyline);
                    }
                }
                else if (f1.strModel[NowItemNum] == "NRM")
                {
                    // A nominal item carries one intercept per category in dblParaB, so the
                    // category count equals its length, not length + 1 as for graded items.
                    for (int c = 0; c < f1.dblParaB[NowItemNum].Length; c++)
                    {
                        line = new Line();
                        line.Stroke = System.Windows.Media.Brushes.Blue;
                        Polyline polyline = new Polyline();
                        polyline.Stroke = System.Windows.Media.Brushes.Blue;
                        string strtmp = "Category" + (c + 1).ToString();
                        backTitle = new TextBlock();
                        backTitle.Text = strtmp;
                        backTitle.FontSize = 16;
                        backTitle.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
                        switch (c)
                        {
                            case 0:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 1:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 2:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 3:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 4:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 5:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 6:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 7:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 8:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 9:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeDashArray = new DoubleCollection { 2, 2 };
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.StrokeDashArray = new DoubleCollection { 2, 2 };
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 10:
                                line.Stroke = System.Windows.Media.Brushes.Blue;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Blue;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                                break;
                            case 11:
                                line.Stroke = System.Windows.Media.Brushes.Green;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Green;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                break;
                            case 12:
                                line.Stroke = System.Windows.Media.Brushes.Gold;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Gold;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                                break;
                            case 13:
                                line.Stroke = System.Windows.Media.Brushes.HotPink;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.HotPink;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink);
                                break;
                            case 14:
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.Red;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                break;

                            case 15:
                                line.Stroke = System.Windows.Media.Brushes.DarkBlue;
                                line.StrokeThickness = 2;
                                polyline.Stroke = System.Windows.Media.Brushes.DarkBlue;
                                polyline.StrokeThickness = 2;
                                backTitle.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                                break;
                        }
                        Canvas.SetLeft(backTitle, 500);
                        Canvas.SetTop(backTitle, System.Convert.ToSingle(20 + 20 * c));
                        GraphCanvas.Children.Add(backTitle);
                        //凡例座標
                        line.X1 = 472;
                        line.Y1 = 28 + 20 * c;
                        line.X2 = 492;
                        line.Y2 = 28 + 20 * c;
                        GraphCanvas.Children.Add(line);

                        // Same sampling and mapping as the graded branch, with each point's
                        // probability taken from dblP_jcNRM.
                        for (double i = System.Convert.ToDouble(ThetaSBox.Text); i < System.Convert.ToDouble(ThetaEBox.Text) + 0.1; i += 0.1)
                        {
                            double dblPt = 0;
                            dblPt = dblP_jcNRM(i, NowItemNum, c);
                            polyline.Points.Add(new Point(System.Convert.ToSingle(i - System.Convert.ToDouble(ThetaSBox.Text)) * (500 / scaleTotal) + 60,
                                System.Convert.ToSingle(360 - dblPt * 350)));
                        }
                        GraphCanvas.Children.Add(polyline);
                    }
                }
                // Reached only when drawing finished without error, so after a failure the ID
                // label still shows the previously drawn item.
                this.ItemIDtextBlock.Text = f1.strItemID[NowItemNum];
            }
            catch
            {
                MessageBox.Show(this, "Error !");
            }
        }

        /// <summary>
        /// Three-parameter logistic: c + (1 - c) / (1 + exp(-D·a·(θ - b))), with a and b from the
        /// first slot of the item's arrays and c from dblParaC. At θ = b the logistic part is 0.5,
        /// so c = 0.2 gives 0.2 + 0.8 × 0.5 = 0.6. For c in 0..1 the result lies between c and 1.
        /// </summary>
        public double dblP_jc3PL(double theta, int j)
        {
            return f1.dblParaC[j] + (1.0 - f1.dblParaC[j]) * (1 / (1 + Math.Exp(-1.0 * D * (f1.dblParaA[j][0] * (theta - f1.dblParaB[j][0])))));
        }

        /// <summary>
        /// Graded-response category probability built from cumulative curves P*k = 1 / (1 +
        /// exp(-D·a·(θ - b_k))), all sharing slope a = dblParaA[j][0]. Category 0 is 1 - P*0, the
        /// top category (c equal to the threshold count) is P*last, and each middle category c is
        /// P*(c-1) - P*c. The values telescope to 1. Example with D 1, a 1, thresholds -1 and 1, θ
        /// 0: P*0 ≈ 0.731 and P*1 ≈ 0.269, giving 0.269, 0.462 and 0.269. Middle values stay
        /// non-negative only when thresholds ascend.
        /// </summary>
        public double dblP_jc(double theta, int j, int c)
        {
            double tmpProb = 0;
            if (c == 0)
            {
                tmpProb = 1.0 - 1 / (1 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
            }
            else if (c == f1.dblParaB[j].Length)
            {
                tmpProb = 1 / (1 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1])));
            }
            else
            {
                tmpProb = 1 / (1 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c - 1]))) - 1 / (1 + Math.Exp(-1.0 * D * f1.dblParaA[j][0] * (theta - f1.dblParaB[j][c])));
            }
            return tmpProb;
        }

        /// <summary>
        /// Nominal-response category probability: exp(D·a_c·θ + b_c) divided by the same term
        /// summed over all categories, so the category values sum to 1. The intercept b is not
        /// scaled by D. Example: slopes 0 and 1, intercepts 0 and 0, θ 0 make each term 1 and each
        /// probability 0.5.
        /// </summary>
        public double dblP_jcNRM(double theta, int j, int c)
        {
            double tmpProb = 0;
            // The sum runs over dblParaA[j], while callers count categories by dblParaB[j]. Both
            // arrays must have the same length for an NRM item.
            for (int i = 0; i < f1.dblParaA[j].Length; i++)
            {
                tmpProb = tmpProb + Math.Exp(D * f1.dblParaA[j][i] * theta + f1.dblParaB[j][i]);
            }
            tmpProb = Math.Exp(D * f1.dblParaA[j][c] * theta + f1.dblParaB[j][c]) / tmpProb;
            return tmpProb;
        }

        /// <summary>
        /// Redraws with the current box values, so edited theta bounds take effect without changing
        /// items.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            LineGraph();
        }

        private void PrevItemButton_Click(object sender, RoutedEventArgs e)
        {
            // Stepping back from the first item wraps to the last, with strItemID length as the
            // item count.
            NowItemNum--;
            if (NowItemNum < 0)
            {
                NowItemNum = f1.strItemID.Length - 1;
            }

            FinishtextBlock.Visibility = System.Windows.Visibility.Collapsed;
            ItemModelBlock.Text = f1.strModel[NowItemNum];
            LineGraph();
        }

        private void NextItemButton_Click(object sender, RoutedEventArgs e)
        {
            // Stepping past the last item wraps to the first.
            NowItemNum++;
            if (NowItemNum > f1.strItemID.Length - 1)
            {
                NowItemNum = 0;
            }

            FinishtextBlock.Visibility = System.Windows.Visibility.Collapsed;
            ItemModelBlock.Text = f1.strModel[NowItemNum];
            LineGraph();
        }

        private void CSVOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides this window while the modal Info3 dialog runs and shows it again once
            // ShowDialog returns.
            this.Visibility = System.Windows.Visibility.Collapsed;
            Info3 ifm3 = new Info3();
            ifm3.intLang = intLang;
            ifm3.Owner = this;
            // Info3 gets the same parent window, so it sees the same item arrays.
            ifm3.setParent(f1);
            ifm3.ShowDialog();
            this.Visibility = System.Windows.Visibility.Visible;

            // The export loop runs after the dialog closes whatever its result, using OutFileName
            // as the folder prefix.
            try
            {
                // Only items among the first intAllItemNum entries with a non-zero intUseItem flag
                // get a file.
                for (int i = 0; i < f1.intAllItemNum; i++)
                {
                    if (f1.intUseItem[i] != 0)
                    {
                        // Trimming the ID keeps padding spaces out of the file name. A prefix
                        // ending in a backslash plus ID "Q1" becomes prefix + "Q1.csv".
                        OutFileName = OutFileName + f1.strItemID[i].Trim() + ".csv";
                        OutICC_File(i);
                        string strtmp = OutFileName;
                        // Cuts the name back after the last backslash. Remove(s_ch + 1, ss - 1)
                        // drops exactly the characters after it, so the file name just added goes
                        // and the prefix is ready for the next item.
                        int s_ch = strtmp.LastIndexOf("\\");
                        int ss = strtmp.Length - s_ch;
                        OutFileName = strtmp.Remove(s_ch + 1, ss - 1);
                    }
                }
                // Shown only when every selected item was written. Prev/Next and Loaded collapse
                // it again.
                FinishtextBlock.Visibility = System.Windows.Visibility.Visible;
            }
            catch
            {
                // Strips a file name that was appended but not yet cut back when a write failed.
                // If the cut already happened, nothing after the last backslash remains to remove.
                OutFileName = OutFileName.Remove(OutFileName.LastIndexOf("\\") + 1);
                MessageBox.Show(this, "Error !");
            }
        }
        //項目特性曲線CSV出力
        public void OutICC_File(int ITEM)
        {
            // Theta step for the rows: list index 0, 1 or 2 gives 0.1, 0.01 or 0.001, and any
            // other index keeps 0.1.
            double scale = 0.1; //Theta 目盛
            if (this.ThetaIntervalBox.SelectedIndex == 0)
            {
                scale = 0.1;
            }
            else if (this.ThetaIntervalBox.SelectedIndex == 1)
            {
                scale = 0.01;
            }
            else if (this.ThetaIntervalBox.SelectedIndex == 2)
            {
                scale = 0.001;
            }
            //******
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(OutFileName, false, System.Text.Encoding.GetEncoding("Shift-JIS")))
            {
                string strWrData = "";
                // Theta bounds are parsed as doubles here, so a fractional bound works for export
                // even though LineGraph rejects it.
                if (f1.strModel[ITEM] == "1PL" || f1.strModel[ITEM] == "2PL" || f1.strModel[ITEM] == "3PL")
                {
                    // Only this dichotomous header quotes its column names.
                    sw.Write("   \"THETA\",    \"Prob\"" + "\r\n");
                    // Rows start at the start bound. The + scale margin keeps the end value
                    // despite rounding in repeated addition, so -4..4 at 0.1 yields about 81 rows.
                    for (double k = System.Convert.ToDouble(ThetaSBox.Text); k < System.Convert.ToDouble(ThetaEBox.Text) + scale; k += scale)
                    {
                        double dblPt = dblP_jc3PL(k, ITEM);
                        // Each field is right-aligned to width 10 with five decimals, so -4 is
                        // written as "  -4.00000".
                        strWrData = string.Format("{0,10:f5},{1,10:f5}", k, dblPt);
                        sw.Write(strWrData + "\r\n");
                    }
                }
                else if (f1.strModel[ITEM] == "GRM" || f1.strModel[ITEM] == "GRMA")
                {
                    // The header lists Category1..CategoryN with N = thresholds + 1, matching the
                    // column count each row writes.
                    sw.Write("     THETA");
                    for (int c = 0; c < f1.dblParaB[ITEM].Length + 1; c++)
                    {
                        sw.Write(", Category" + System.Convert.ToString(c + 1));
                    }
                    sw.Write("\r\n");
                    for (double i = System.Convert.ToDouble(ThetaSBox.Text); i < System.Convert.ToDouble(ThetaEBox.Text) + scale; i += scale)
                    {
                        // Each row starts with theta, then appends one probability per category in
                        // order.
                        strWrData = string.Format("{0,10:f5}", i);
                        for (int c = 0; c < f1.dblParaB[ITEM].Length + 1; c++)
                        {
                            double dblPt = dblP_jc(i, ITEM, c);
                            strWrData = strWrData + string.Format(",{0,10:f5}", dblPt);
                        }
                        sw.Write(strWrData + "\r\n");
                    }
                }
                else if (f1.strModel[ITEM] == "NRM")
                {
                    // The NRM header and rows use dblParaB's length as the category count, as
                    // LineGraph does.
                    sw.Write("     THETA");
                    for (int c = 0; c < f1.dblParaB[ITEM].Length; c++)
                    {
                        sw.Write(", Category" + System.Convert.ToString(c + 1));
                    }
                    sw.Write("\r\n");
                    for (double i = System.Convert.ToDouble(ThetaSBox.Text); i < System.Convert.ToDouble(ThetaEBox.Text) + scale; i += scale)
                    {
                        // Same row layout as the graded branch, with values from dblP_jcNRM.
                        strWrData = string.Format("{0,10:f5}", i);
                        for (int c = 0; c < f1.dblParaB[ITEM].Length; c++)
                        {
                            double dblPt = dblP_jcNRM(i, ITEM, c);
                            strWrData = strWrData + string.Format(",{0,10:f5}", dblPt);
                        }
                        sw.Write(strWrData + "\r\n");
                    }
                }
            }
        }
    }
}
