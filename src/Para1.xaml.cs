/*
 * Estimates item response theory parameters for the 1PL, 2PL, 3PL, graded (GRM, GRMA) and nominal
 * (NRM) models from a fixed-column response file, then writes the item parameters, ability
 * distributions and fit to CSV files. ReadData reads the file into intData and counts answers per
 * group and category. It then sizes the per-item parameter arrays and opens the item window, and
 * only then enables the Start button. StartButton_Click reads the quadrature prior and computes
 * starting values. It then alternates E_step with the M-step chosen by strModel until the largest
 * parameter change of a cycle reaches EMCrit, and finally calls OutPut_File. All steps share their
 * state through the public fields, so each one depends on the arrays left by the one before.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EasyEstimation
{
    public partial class Para1 : Window
    {
        /// <summary>
        /// Parent window stored by setParent.
        /// </summary>
        private MainWindow f1;
        /// <summary>
        /// Per-item slope arrays. The logistic and graded formulas read only index 0, while NRM
        /// keeps one slope per category. A fixed item keeps whatever length it had when ReadData
        /// allocated it.
        /// </summary>
        public double[][] dblParaA;
        /// <summary>
        /// Per-item location arrays. The M-steps keep each entry equal to -g/a for the matching
        /// intercept in dblParaG, and OutPut_File writes these for the non-NRM models.
        /// </summary>
        public double[][] dblParaB;
        /// <summary>
        /// Per-item intercepts, g = -a*b. Their length sets the category count used everywhere
        /// else: length + 1 for the logistic and graded models, and length itself for NRM.
        /// </summary>
        public double[][] dblParaG;
        /// <summary>
        /// Lower asymptote per item, read only by the 3PL formulas. SetItemPara starts non-fixed
        /// 3PL items at 1/NALT, and M_step3PL keeps it between 0.01 and 0.5.
        /// </summary>
        public double[] dblParaC;
        /// <summary>
        /// Standard errors that run parallel to the parameter arrays above. Whenever a parameter is
        /// pushed back onto a bound, its SE is overwritten with 9.9999 to mark the clamped value in
        /// the output.
        /// </summary>
        public double[][] dblParaASE;
        public double[][] dblParaBSE;
        public double[][] dblParaGSE;
        public double[] dblParaCSE;
        /// <summary>
        /// Set by the pair of D radio buttons. When it is true, OutPut_File divides every slope and
        /// slope SE by 1.702 just before writing, and the files are headed D = 1.702. The D field
        /// itself is left unchanged.
        /// </summary>
        public bool booD1702;
        /// <summary>
        /// Response matrix indexed [examinee, item], holding 0-based categories after the data
        /// minimum has been subtracted. The value 999 marks an omitted answer, and every loop over
        /// responses skips it.
        /// </summary>
        public int[,] intData;
        /// <summary>
        /// Number of lines in the data file. Each line is one examinee.
        /// </summary>
        public int intSubNum;
        /// <summary>
        /// Count indexed [item, group] of examinees in that group who answered the item. Each line
        /// adds one for every item of its group, and each omit takes one back. UpdatePreDistP
        /// divides expected counts by this value.
        /// </summary>
        public int[,] intGroupSubNum;
        /// <summary>
        /// 0-based group index of each examinee, taken from the digit in the group column minus
        /// one. It is always 0 when there is a single group.
        /// </summary>
        public int[] intGroup;
        /// <summary>
        /// Position selected in the baseline combo box. When no item is fixed, OutPut_File
        /// standardizes the theta scale to this group's estimated distribution.
        /// </summary>
        public int intBaseLineGroup;
        /// <summary>
        /// Quadrature node values indexed [group, node], taken from the first field of each
        /// prior-file line. OutPut_File rescales them in place.
        /// </summary>
        public double[,] dblPreDist;
        /// <summary>
        /// Quadrature weights indexed [group, node]. They start from the second field of the prior
        /// file and are replaced by UpdatePreDistP on cycles where booCheckPreDist is on.
        /// </summary>
        public double[,] dblPreDistP;
        /// <summary>
        /// Number of quadrature nodes, which equals the number of lines in the prior file.
        /// </summary>
        public int intQuadNum;
        /// <summary>
        /// Expected number of examinees at each [group, item, node], equal to the sum of r_jkc over
        /// categories. E_step rebuilds it from scratch on every call.
        /// </summary>
        public double[,,] n_jk;
        /// <summary>
        /// Expected number of examinees at each [group, item, node] answering in each category. It
        /// accumulates every examinee's posterior share at the node they answered.
        /// </summary>
        public double[,,][] r_jkc;
        /// <summary>
        /// Largest parameter change of the current EM cycle. StartButton_Click resets it to 0
        /// before each E-step and the M-step raises it, so the EM loop ends once a whole cycle
        /// moves no parameter by more than EMCrit.
        /// </summary>
        public double kijun_All;
        /// <summary>
        /// EM cycle counter. It is checked against EMRep and printed in the status lines.
        /// </summary>
        public int times_All;
        /// <summary>
        /// Parameter values kept from the previous check, which the M-steps compare against to
        /// raise kijun_All. OldParaB and OldParaC hold only one value per item: the first location
        /// and the asymptote.
        /// </summary>
        public double[][] OldParaA;
        public double[] OldParaB;
        public double[] OldParaC;
        public double[][] OldParaG;
        /// <summary>
        /// 1-based number of the item with the largest change. WriteMStepStatus reads it as
        /// strItemID[MaxPara - 1].
        /// </summary>
        public int MaxPara;
        /// <summary>
        /// Minus twice the summed log marginal likelihood of all examinees, as computed by E_step.
        /// </summary>
        public double LogLikelihood;
        /// <summary>
        /// Number of response columns. ReadData takes it from the length of the first data line
        /// after the leading columns are removed.
        /// </summary>
        public int intAllItemNum;
        /// <summary>
        /// Number of items whose intUseItem flag is 1 when the item window closes. SetItemPara
        /// lowers it when it drops an item.
        /// </summary>
        public int intUseItemNum;
        public string[] strItemID;
        /// <summary>
        /// NRM starting-value counts of non-omitted answers, indexed [item][category].
        /// </summary>
        public int[][] intItemCateNum_jc;
        /// <summary>
        /// Set to 1 when an item takes part in estimation and 0 otherwise. CalcFreq sets 1 when any
        /// group has any answer. SetItemPara clears it when a category has no answers, and every
        /// likelihood and update loop skips items marked 0.
        /// </summary>
        public int[] intUseItem;
        /// <summary>
        /// While this is true, each M-step ends by re-estimating the quadrature weights through
        /// UpdatePreDistP.
        /// </summary>
        public bool booCheckPreDist;
        /// <summary>
        /// Category counts indexed [item][category], used by the non-NRM starting values for
        /// thresholds and for the empty-category test.
        /// </summary>
        public int[][] ItemResNum_jc;
        /// <summary>
        /// Number of non-omitted answers per item. It is the divisor for means, SDs and the outfit
        /// average.
        /// </summary>
        public int[] ItemResNum;
        /// <summary>
        /// Set to 1 for items that SetItemPara dropped because some category had no answers.
        /// OutPut_File prints their counts with a caution line.
        /// </summary>
        public int[] PrintItemRes;
        /// <summary>
        /// Raw counts indexed [group][item][category]. Each inner array is only as long as the
        /// highest category seen in that group plus one, so groups can differ in length.
        /// </summary>
        public int[][][] intRawFreqgjc;
        /// <summary>
        /// Number of omitted answers per [group][item].
        /// </summary>
        public int[][] intRawOmitFreq;
        /// <summary>
        /// Text before the response columns of each line, kept per examinee.
        /// </summary>
        public string[] extData;
        public int intLang;
        /// <summary>
        /// Per-item flag that keeps an item out of every M-step update and out of starting-value
        /// estimation. ReadData sets it to false for all items.
        /// </summary>
        public bool[] booFix;
        /// <summary>
        /// True when at least one item is fixed. It switches off the common-slope updates, the
        /// second EM pass that refreshes the prior, and the rescaling in OutPut_File.
        /// </summary>
        public bool booFixAll;
        /// <summary>
        /// Slope of the last fixed item that SetItemPara visits. For 1PL and GRMA it is copied to
        /// every item when any item is fixed.
        /// </summary>
        private double fixParaA;
        /// <summary>
        /// Scale constant multiplied into every logistic exponent. The code here only ever assigns
        /// it the value 1.0.
        /// </summary>
        public double D = 1.0;
        /// <summary>
        /// Number of groups, read from GroupNumBox by ReadData. It sizes the first dimension of
        /// every per-group array.
        /// </summary>
        public int intGroupNum = 2;
        /// <summary>
        /// Single character that marks an omitted answer. ReadData uses "P" when the box is left
        /// empty.
        /// </summary>
        public string omitChar = "";
        /// <summary>
        /// 1 when the lowest data value is coded 1, and 0 when it is coded 0. ReadFullData decides
        /// the same thing directly from Combo01Box.
        /// </summary>
        public int intCheck01Start = 1;
        /// <summary>
        /// These initial iteration caps and thresholds are replaced in ParaStart_Loaded by the
        /// checked radio defaults: 500 EM cycles, 10 M-step iterations, 0.001 and 0.0001.
        /// </summary>
        public int EMRep = 500;
        public int MStepRep = 500;
        public double EMCrit = 0.001;
        public double MStepCrit = 0.0001;
        /// <summary>
        /// Log text built up during estimation and appended to the end of the result file.
        /// </summary>
        public string strLog = "";
        /// <summary>
        /// Model code. Every branch compares it against the exact strings 1PL, 2PL, 3PL, GRM, GRMA
        /// and NRM. Any other value makes RunMStep do nothing.
        /// </summary>
        public string strModel = "";
        /// <summary>
        /// Number used in 1/NALT for the starting 3PL asymptote and for the shape of the asymptote
        /// prior in M_step3PL.
        /// </summary>
        public double NALT = 5.0;
        /// <summary>
        /// Cleared at the start of ReadFullData and set true only after its read loop ends without
        /// throwing. ReadData stops when it is false.
        /// </summary>
        public bool CalcOK;

        public Para1()
        {
            InitializeComponent();
        }

        public void setParent(MainWindow parent)
        {
            f1 = parent;
        }

        /// <summary>
        /// Lets the window repaint in the middle of long work on the UI thread. It pushes a nested
        /// dispatcher frame and queues ExitFrames at Background priority, so everything of higher
        /// priority already queued (layout, rendering, input) runs before the frame ends and
        /// control returns here.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Runs from the queue that DoEvents filled. Setting Continue to false makes the pending
        /// PushFrame call return.
        /// </summary>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Shows the owner window again and then closes this one.
        /// </summary>
        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            Owner.Show();
            Close();
        }

        /// <summary>
        /// Rewrites the labels in English when intLang is 0 and in Japanese for any other value. It
        /// unchecks only the opposite menu item, so callers must set the chosen item's check
        /// themselves, as both menu handlers do.
        /// </summary>
        private void Change_Lang()
        {
            if (intLang == 0)
            {
                textBlock1.Text = "Data File";
                textBlock2.Text = "ID column";
                textBlock3.Text = "Number of Characters for ID";
                textBlock4.Text = "Response Data column";
                textBlock5.Text = "Character of Omit";
                textBlock6.Text = "Output File";
                textBlock8.Text = "Minimum value in Data";
                textBlockGroupNum.Text = "Number of Group";
                textBlockGroupCol.Text = "Group Column";
                textBlockBaseLine.Text = "Baseline Group";
                DataOKLabel.Content = "DATA FORMAT OK !  Number of Items = ";
                MenuJapanese.IsChecked = false;
                return;
            }
            textBlock1.Text = "データファイル";
            textBlock2.Text = "ID開始桁";
            textBlock3.Text = "IDの文字数";
            textBlock4.Text = "反応データ開始桁";
            textBlock5.Text = "欠測値文字列";
            textBlock6.Text = "出力ファイル";
            textBlock8.Text = "データの最小値";
            textBlockGroupNum.Text = "集団の数";
            textBlockGroupCol.Text = "集団変数の位置";
            textBlockBaseLine.Text = "基準グループ";
            DataOKLabel.Content = "データ形式 OK !  項目数 = ";
            MenuEnglish.IsChecked = false;
        }

        /// <summary>
        /// Both menu handlers set the two check marks and intLang together, so the menu items act
        /// as one exclusive pair.
        /// </summary>
        private void MenuEnglish_Click(object sender, RoutedEventArgs e)
        {
            MenuEnglish.IsChecked = true;
            MenuJapanese.IsChecked = false;
            intLang = 0;
            Change_Lang();
        }

        private void MenuJapanese_Click(object sender, RoutedEventArgs e)
        {
            MenuEnglish.IsChecked = false;
            MenuJapanese.IsChecked = true;
            intLang = 1;
            Change_Lang();
        }

        /// <summary>
        /// The two D buttons behave as a pair: checking one unchecks the other, and only booD1702
        /// records the choice. The value actually used in the probability formulas stays in the D
        /// field.
        /// </summary>
        private void D10_Checked(object sender, RoutedEventArgs e)
        {
            ConstDText.Text = "Const. D=1.0";
            D1702.IsChecked = false;
            booD1702 = false;
        }

        private void D1702_Checked(object sender, RoutedEventArgs e)
        {
            ConstDText.Text = "Const. D=1.702";
            D10.IsChecked = false;
            booD1702 = true;
        }

        /// <summary>
        /// Each EM-count button unchecks its siblings and sets EMRep, which gives separate check
        /// controls radio-button behaviour. The same pattern is used for every setting group below.
        /// </summary>
        private void EM100_Checked(object sender, RoutedEventArgs e)
        {
            EM500.IsChecked = false;
            EM1000.IsChecked = false;
            EMRep = 100;
        }

        private void EM500_Checked(object sender, RoutedEventArgs e)
        {
            EM100.IsChecked = false;
            EM1000.IsChecked = false;
            EMRep = 500;
        }

        private void EM1000_Checked(object sender, RoutedEventArgs e)
        {
            EM100.IsChecked = false;
            EM500.IsChecked = false;
            EMRep = 1000;
        }

        /// <summary>
        /// Threshold for the outer EM loop. It stops once a full cycle changes no tracked parameter
        /// by more than EMCrit.
        /// </summary>
        private void EMC001_Checked(object sender, RoutedEventArgs e)
        {
            EMC0001.IsChecked = false;
            EMCrit = 0.01;
        }

        private void EMC0001_Checked(object sender, RoutedEventArgs e)
        {
            EMC001.IsChecked = false;
            EMCrit = 0.001;
        }

        /// <summary>
        /// Cap on Newton iterations inside each single M-step call, separate from the EM cycle cap.
        /// </summary>
        private void MS10_Checked(object sender, RoutedEventArgs e)
        {
            MS100.IsChecked = false;
            MS500.IsChecked = false;
            MS1000.IsChecked = false;
            MStepRep = 10;
        }

        private void MS100_Checked(object sender, RoutedEventArgs e)
        {
            MS10.IsChecked = false;
            MS500.IsChecked = false;
            MS1000.IsChecked = false;
            MStepRep = 100;
        }

        private void MS500_Checked(object sender, RoutedEventArgs e)
        {
            MS10.IsChecked = false;
            MS100.IsChecked = false;
            MS1000.IsChecked = false;
            MStepRep = 500;
        }

        private void MS1000_Checked(object sender, RoutedEventArgs e)
        {
            MS10.IsChecked = false;
            MS100.IsChecked = false;
            MS500.IsChecked = false;
            MStepRep = 1000;
        }

        /// <summary>
        /// Threshold on the largest change between two Newton iterations within one M-step call.
        /// </summary>
        private void MSC001_Checked(object sender, RoutedEventArgs e)
        {
            MSC0001.IsChecked = false;
            MSC00001.IsChecked = false;
            MStepCrit = 0.01;
        }

        private void MSC0001_Checked(object sender, RoutedEventArgs e)
        {
            MSC001.IsChecked = false;
            MSC00001.IsChecked = false;
            MStepCrit = 0.001;
        }

        private void MSC00001_Checked(object sender, RoutedEventArgs e)
        {
            MSC001.IsChecked = false;
            MSC0001.IsChecked = false;
            MStepCrit = 0.0001;
        }

        /// <summary>
        /// Applies the language and default settings when the window opens. Start stays disabled
        /// until ReadData succeeds, and the group controls are grey and disabled for the one-group
        /// default. Checking each default radio also fires its handler, so the field assignments
        /// that follow only repeat those values.
        /// </summary>
        private void ParaStart_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                MenuEnglish.IsChecked = true;
                MenuJapanese.IsChecked = false;
            }
            else
            {
                MenuEnglish.IsChecked = false;
                MenuJapanese.IsChecked = true;
            }
            Change_Lang();
            StatusBox.Text = "Status";
            Combo01Box.SelectedIndex = 1;
            StartButton.IsEnabled = false;
            GroupColBox.IsEnabled = false;
            GroupColBox.Background = new SolidColorBrush(Colors.Gray);
            ComboBaseLineBox.SelectedIndex = 0;
            ComboBaseLineBox.IsEnabled = false;
            // The file box stays red until a file is dropped onto it, when DataFileBox_Drop turns
            // it black.
            DataFileBox.Foreground = new SolidColorBrush(Colors.Red);
            textBlock9.Visibility = Visibility.Hidden;
            D10.IsChecked = true;
            booD1702 = false;
            EM500.IsChecked = true;
            EMRep = 500;
            EMC0001.IsChecked = true;
            EMCrit = 0.001;
            MS10.IsChecked = true;
            MStepRep = 10;
            MSC00001.IsChecked = true;
            MStepCrit = 0.0001;
        }

        /// <summary>
        /// Brings the window forward while something is dragged over it, so that the file box can
        /// receive the drop.
        /// </summary>
        private void ParaStart_PreviewDragOver(object sender, DragEventArgs e)
        {
            ParaStart.Activate();
        }

        /// <summary>
        /// Clears the box whenever its text is not an integer: "12" stays and "12a" is emptied. A
        /// leading sign still parses, so "-3" is kept.
        /// </summary>
        private void IDColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int value;
            if (!int.TryParse(box.Text, out value) || box.Text == "")
            {
                box.Text = "";
            }
        }

        /// <summary>
        /// Applies the same integer-only rule to the ID length box.
        /// </summary>
        private void IDNumBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int value;
            if (!int.TryParse(box.Text, out value) || box.Text == "")
            {
                box.Text = "";
            }
        }

        /// <summary>
        /// Applies the same integer-only rule to the response start column.
        /// </summary>
        private void DataColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int value;
            if (!int.TryParse(box.Text, out value) || box.Text == "")
            {
                box.Text = "";
            }
        }

        /// <summary>
        /// Any text that is not a positive count becomes "1", so the group count is never empty or
        /// zero. The count then rebuilds the baseline combo; for example, "3" gives the entries 1,
        /// 2, 3 with the first one selected.
        /// </summary>
        private void GroupNumBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int value;
            if (!int.TryParse(box.Text, out value) || box.Text == "" || box.Text == "0")
            {
                box.Text = "1";
            }
            // The handler can fire before GroupColBox has been assigned, so the dependent controls
            // are touched only once it exists.
            if (GroupColBox != null)
            {
                // With one group, the group column is greyed and disabled, and the baseline list
                // holds only "1". ReadFullData then puts every examinee in group 0 without reading
                // the column.
                if (box.Text == "1")
                {
                    GroupColBox.IsEnabled = false;
                    GroupColBox.Background = new SolidColorBrush(Colors.Gray);
                    ComboBaseLineBox.Items.Clear();
                    ComboBaseLineBox.Items.Add("1");
                    ComboBaseLineBox.IsEnabled = false;
                    ComboBaseLineBox.Background = new SolidColorBrush(Colors.Gray);
                    ComboBaseLineBox.SelectedIndex = 0;
                    return;
                }
                GroupColBox.IsEnabled = true;
                GroupColBox.Background = new SolidColorBrush(Colors.White);
                ComboBaseLineBox.Items.Clear();
                for (int group = 0; group < Convert.ToInt32(box.Text); group++)
                {
                    ComboBaseLineBox.Items.Add((group + 1).ToString());
                }
                ComboBaseLineBox.IsEnabled = true;
                ComboBaseLineBox.Background = new SolidColorBrush(Colors.White);
                ComboBaseLineBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Applies the same integer-only rule to the group column.
        /// </summary>
        private void GroupColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int value;
            if (!int.TryParse(box.Text, out value) || box.Text == "")
            {
                box.Text = "";
            }
        }

        /// <summary>
        /// Accepts only file drops. Marking the event handled stops the text box's own text-drag
        /// handling from replacing the effect chosen here.
        /// </summary>
        private void DataFileBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// If several files are dropped, the loop leaves the last one in the box. The output name
        /// is the path up to its last dot plus ParaResult.csv, so scores.txt becomes
        /// scoresParaResult.csv; a path with no dot just gets the suffix.
        /// </summary>
        private void DataFileBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    DataFileBox.Text = file;
                }
                string path = DataFileBox.Text;
                int dotIndex = path.LastIndexOf(".");
                string basePath = path;
                if (dotIndex >= 0)
                {
                    basePath = path.Remove(dotIndex, path.Length - dotIndex);
                }
                OutBox.Text = basePath + "ParaResult.csv";
                DataFileBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void ReadDataButton_Click(object sender, RoutedEventArgs e)
        {
            ReadData();
        }

        /// <summary>
        /// Replaces an item's slope, location and intercept arrays, and their SE arrays, with new
        /// zero-filled arrays. Locations and intercepts always get the same length, which the
        /// probability functions rely on.
        /// </summary>
        private void AllocateItemPara(int item, int slopeCount, int locationCount)
        {
            dblParaA[item] = new double[slopeCount];
            dblParaASE[item] = new double[slopeCount];
            dblParaB[item] = new double[locationCount];
            dblParaBSE[item] = new double[locationCount];
            dblParaG[item] = new double[locationCount];
            dblParaGSE[item] = new double[locationCount];
        }

        /// <summary>
        /// Loads the data and prepares everything estimation needs. It sizes the items from the
        /// first line and reads every line through ReadFullData. It then counts categories per
        /// group, sizes the parameter arrays, and opens the item window modally before sizing again
        /// and enabling Start. Any failure shows a message and leaves Start in its previous state.
        /// </summary>
        public void ReadData()
        {
            try
            {
                // Records the chosen minimum. ReadFullData reads the combo text again itself to
                // decide whether to subtract one.
                if (Combo01Box.Text == "1")
                {
                    intCheck01Start = 1;
                }
                else
                {
                    intCheck01Start = 0;
                }
                string dataFile = DataFileBox.Text;
                if (File.Exists(dataFile))
                {
                    // Only the first line is read here; its length after the leading columns sets
                    // the number of items for the whole file.
                    string firstLine;
                    using (StreamReader reader = new StreamReader(dataFile, Encoding.GetEncoding("Shift-JIS")))
                    {
                        firstLine = reader.ReadLine();
                    }
                    // The group column must parse as an integer even when there is one group,
                    // otherwise reading stops here.
                    try
                    {
                        Convert.ToInt32(GroupColBox.Text);
                    }
                    catch
                    {
                        if (intLang == 0)
                        {
                            MessageBox.Show(this, "Fail to read Group column !");
                        }
                        else
                        {
                            MessageBox.Show(this, "グループ変数読み込み失敗！");
                        }
                        return;
                    }
                    // The response start column is 1-based: a value of 5 means the first four
                    // characters of every line are removed before the responses.
                    int dataColumn;
                    try
                    {
                        dataColumn = Convert.ToInt32(DataColBox.Text);
                    }
                    catch
                    {
                        if (intLang == 0)
                        {
                            MessageBox.Show(this, "Fail to read ID column !");
                        }
                        else
                        {
                            MessageBox.Show(this, "IDの桁数読み込み失敗!");
                        }
                        return;
                    }
                    omitChar = OmitBox.Text;
                    if (omitChar == "")
                    {
                        omitChar = "P";
                    }
                    // With a 30-character first line and a start column of 11, ten characters are
                    // removed and 20 items remain. Any later line shorter than this makes
                    // Substring throw inside ReadFullData.
                    firstLine = firstLine.Remove(0, dataColumn - 1);
                    intAllItemNum = firstLine.Length;
                    intUseItem = new int[intAllItemNum];
                    booFix = new bool[intAllItemNum];
                    strItemID = new string[intAllItemNum];
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        // Default IDs are 1-based and zero-padded to three digits: index 0 becomes
                        // Item001 and index 11 becomes Item012.
                        strItemID[item] = string.Format("Item{0:000}", item + 1);
                        booFix[item] = false;
                    }
                    if (intLang == 0)
                    {
                        StatusBox.Text = "[Read all data]\r\n";
                    }
                    else
                    {
                        StatusBox.Text += "全データ読み込み\r\n";
                    }
                    StatusBox.ScrollToEnd();
                    // The group count and baseline are read here. intGroupSubNum is sized [items,
                    // groups] before ReadFullData fills it, because ReadFullData increments it
                    // without allocating it.
                    intGroupNum = Convert.ToInt32(GroupNumBox.Text);
                    intGroupSubNum = new int[intAllItemNum, intGroupNum];
                    intBaseLineGroup = ComboBaseLineBox.SelectedIndex;
                    // Lets the status text repaint before the blocking file read begins.
                    DoEvents();
                    DoEvents();
                    ReadFullData();
                    if (!CalcOK)
                    {
                        return;
                    }
                    // Allocates the outer per-group arrays; CalcFreq fills the per-item rows.
                    intRawFreqgjc = new int[intGroupNum][][];
                    intRawOmitFreq = new int[intGroupNum][];
                    for (int group = 0; group < intGroupNum; group++)
                    {
                        intRawFreqgjc[group] = new int[intAllItemNum][];
                        intRawOmitFreq[group] = new int[intAllItemNum];
                    }
                    // CalcFreq also sets intUseItem for each item, so the item count shown below
                    // depends on this loop.
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        CalcFreq(item);
                    }
                    dblParaA = new double[intAllItemNum][];
                    dblParaB = new double[intAllItemNum][];
                    dblParaG = new double[intAllItemNum][];
                    dblParaC = new double[intAllItemNum];
                    dblParaASE = new double[intAllItemNum][];
                    dblParaBSE = new double[intAllItemNum][];
                    dblParaGSE = new double[intAllItemNum][];
                    dblParaCSE = new double[intAllItemNum];
                    // categoryCount is the longest count array across groups, that is, the highest
                    // category seen in any group plus one. NRM gets one slope and one intercept
                    // per category. The other models get categoryCount - 1 of each, so 4
                    // categories give 3 locations. A single-category item still gets one entry, or
                    // two for NRM.
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        int categoryCount = intRawFreqgjc.Max(freq => freq[item].Length);
                        if (categoryCount == 1)
                        {
                            if (strModel == "NRM")
                            {
                                AllocateItemPara(item, 2, 2);
                            }
                            else
                            {
                                AllocateItemPara(item, 1, 1);
                            }
                        }
                        else if (strModel == "NRM")
                        {
                            AllocateItemPara(item, categoryCount, categoryCount);
                        }
                        else
                        {
                            AllocateItemPara(item, categoryCount - 1, categoryCount - 1);
                        }
                    }
                    // The item window opens modally while this one is hidden. ShowDialog blocks,
                    // so intUseItem and booFix are read below only after that window has closed.
                    Para2 itemWindow = new Para2();
                    itemWindow.setParent(this);
                    itemWindow.intLang = intLang;
                    itemWindow.Owner = this;
                    itemWindow.Topmost = true;
                    itemWindow.Left = Left;
                    itemWindow.Top = Top;
                    Visibility = Visibility.Hidden;
                    itemWindow.ShowDialog();
                    // Counts the items still marked for use once the dialog has returned.
                    intUseItemNum = 0;
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        intUseItemNum += intUseItem[item];
                    }
                    // Non-fixed items are given fresh zeroed arrays: one slope and categoryCount -
                    // 1 locations for the logistic and graded models, and one of each per category
                    // for NRM. Fixed items keep their arrays and values as they are.
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (!booFix[item])
                        {
                            int categoryCount = intRawFreqgjc.Max(freq => freq[item].Length);
                            if (categoryCount == 1)
                            {
                                if (strModel == "NRM")
                                {
                                    AllocateItemPara(item, 2, 2);
                                }
                                else
                                {
                                    AllocateItemPara(item, 1, 1);
                                }
                            }
                            else if (strModel == "NRM")
                            {
                                AllocateItemPara(item, categoryCount, categoryCount);
                            }
                            else
                            {
                                AllocateItemPara(item, 1, categoryCount - 1);
                            }
                        }
                    }
                    if (intLang == 0)
                    {
                        DataOKLabel.Content = "DATA FORMAT OK Number of Items = " + intUseItemNum.ToString();
                    }
                    else
                    {
                        DataOKLabel.Content = "データ形式\u3000OK\u3000使用項目数 " + intUseItemNum.ToString();
                    }
                    // Red text flags that the data are loaded and Start is now available.
                    DataOKLabel.Foreground = new SolidColorBrush(Colors.Red);
                    DataOKLabel.IsEnabled = true;
                    StartButton.IsEnabled = true;
                }
                else if (intLang == 0)
                {
                    MessageBox.Show(this, "No Data file !");
                }
                else
                {
                    MessageBox.Show(this, "データファイルが見つかりません！");
                }
            }
            catch
            {
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Fail to read Data File!");
                }
                else
                {
                    MessageBox.Show(this, "データファイル読み込み失敗!");
                }
            }
        }

        /// <summary>
        /// Reads the whole data file into intData, intGroup, extData and intGroupSubNum. The file
        /// is read twice: once to count lines so the arrays can be sized, and once to parse them.
        /// On any exception it reports the line number, shows the owner window and closes this one,
        /// leaving CalcOK false.
        /// </summary>
        public void ReadFullData()
        {
            int lineNumber = 0;
            CalcOK = false;
            try
            {
                // These starting values are always replaced by the box contents, or the method
                // returns first.
                int groupColumn = 18;
                try
                {
                    groupColumn = Convert.ToInt32(GroupColBox.Text);
                }
                catch
                {
                    if (intLang == 0)
                    {
                        MessageBox.Show(this, "Fail to read Group column !");
                    }
                    else
                    {
                        MessageBox.Show(this, "グループ変数読み込み失敗！");
                    }
                    return;
                }
                int dataColumn = 33;
                try
                {
                    dataColumn = Convert.ToInt32(DataColBox.Text);
                }
                catch
                {
                    if (intLang == 0)
                    {
                        MessageBox.Show(this, "Fail to read ID column !");
                    }
                    else
                    {
                        MessageBox.Show(this, "IDの桁数読み込み失敗!");
                    }
                    return;
                }
                string dataFile = DataFileBox.Text;
                StatusBox.Text += "\r\n";
                StatusBox.Text += "Data File = " + dataFile + "\r\n";
                StatusBox.ScrollToEnd();
                if (File.Exists(dataFile))
                {
                    using (StreamReader reader = new StreamReader(dataFile, Encoding.GetEncoding("Shift-JIS")))
                    {
                        intSubNum = 0;
                        // Every line is counted as an examinee, including a blank one, and a blank
                        // line then makes the parse below throw.
                        while (reader.ReadLine() != null)
                        {
                            intSubNum++;
                        }
                    }
                    using (StreamReader reader = new StreamReader(dataFile, Encoding.GetEncoding("Shift-JIS")))
                    {
                        intData = new int[intSubNum, intAllItemNum];
                        intGroup = new int[intSubNum];
                        int subject = 0;
                        extData = new string[intSubNum];
                        while (true)
                        {
                            string line = reader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }
                            int item = 0;
                            // With one group the group column is never read. Otherwise the code is
                            // a single character at the 1-based column, so '2' becomes group index
                            // 1. A non-digit, or a code that is zero or above intGroupNum, throws
                            // and is reported with its line.
                            if (intGroupNum == 1)
                            {
                                intGroup[subject] = 0;
                            }
                            else
                            {
                                intGroup[subject] = Convert.ToInt32(line.Substring(groupColumn - 1, 1)) - 1;
                            }
                            // Every item of this examinee's group is counted first. Each omit
                            // below takes its count back, so the net value is the number of
                            // answers.
                            for (int k = 0; k < intAllItemNum; k++)
                            {
                                intGroupSubNum[k, intGroup[subject]]++;
                            }
                            // Keeps the text before the response columns, usually the ID and group
                            // code, and then removes it so that item k sits at index k.
                            extData[subject] = line.Substring(0, dataColumn - 1);
                            line = line.Remove(0, dataColumn - 1);
                            while (item != intAllItemNum)
                            {
                                string response = line.Substring(item, 1);
                                // The omit character is compared as a one-character string. A
                                // multi-character omit text never matches a single response.
                                if (response == omitChar)
                                {
                                    intData[subject, item] = 999;
                                    intGroupSubNum[item, intGroup[subject]]--;
                                }
                                else
                                {
                                    // Each response is one hexadecimal digit, which allows up to
                                    // 16 categories. For example, 'A' is 10 and becomes 9 when the
                                    // data start at 1. A non-hex character makes Convert throw,
                                    // and the catch reports the line.
                                    int value = Convert.ToInt32(response, 16);
                                    if (value >= 0 && value < 16)
                                    {
                                        if (Combo01Box.Text == "0")
                                        {
                                            intData[subject, item] = value;
                                        }
                                        else
                                        {
                                            intData[subject, item] = value - 1;
                                        }
                                    }
                                    else
                                    {
                                        if (intLang == 0)
                                        {
                                            MessageBox.Show(this, "Faile to read data file.\r\nLine " + (subject + 1).ToString());
                                        }
                                        else
                                        {
                                            MessageBox.Show(this, "データファイル読み込み失敗!\u3000" + (subject + 1).ToString() + "行目");
                                        }
                                        reader.Close();
                                        break;
                                    }
                                }
                                item++;
                            }
                            subject++;
                            // lineNumber is one past the count of finished lines, so the catch
                            // reports the 1-based line that was being parsed when the exception
                            // occurred.
                            lineNumber = subject + 1;
                        }
                    }
                    // Reached only when the loops finish without an exception; ReadData checks
                    // this flag before continuing.
                    CalcOK = true;
                    if (intLang == 0)
                    {
                        StatusBox.Text += "\r\n";
                        StatusBox.Text += "Num of examinees = " + intSubNum.ToString() + "\r\n";
                    }
                    else
                    {
                        StatusBox.Text += "\r\n";
                        StatusBox.Text += "受験者数\u3000" + intSubNum.ToString() + "\u3000でした．\r\n";
                    }
                    StatusBox.ScrollToEnd();
                }
                else if (intLang == 0)
                {
                    MessageBox.Show(this, "No Data file ! ");
                }
                else
                {
                    MessageBox.Show(this, "データファイルが見つかりません！");
                }
            }
            catch
            {
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Fail to read Data File !\r\nLine " + lineNumber.ToString());
                }
                else
                {
                    MessageBox.Show(this, "データファイル読み込み失敗!\r\nLine " + lineNumber.ToString());
                }
                Owner.Show();
                Close();
            }
        }

        /// <summary>
        /// Builds the raw category and omit counts for item j in every group. Each group's array
        /// starts with one slot and grows to the highest category seen plus one, so a group whose
        /// answers are 0 and 2 ends with [n0, 0, n2]. The item is marked usable when any group has
        /// any non-omitted answer.
        /// </summary>
        public void CalcFreq(int j)
        {
            for (int group = 0; group < intGroupNum; group++)
            {
                intRawFreqgjc[group][j] = new int[1];
                intRawOmitFreq[group][j] = 0;
            }
            for (int subject = 0; subject < intSubNum; subject++)
            {
                int group = intGroup[subject];
                int response = intData[subject, j];
                if (response == 999)
                {
                    intRawOmitFreq[group][j]++;
                }
                else if (response > intRawFreqgjc[group][j].Length - 1)
                {
                    // Array.Resize keeps the existing counts and zero-fills the new slots before
                    // the current answer is added.
                    Array.Resize(ref intRawFreqgjc[group][j], response + 1);
                    intRawFreqgjc[group][j][response] += 1;
                }
                else
                {
                    intRawFreqgjc[group][j][response] += 1;
                }
            }
            intUseItem[j] = 0;
            for (int group = 0; group < intGroupNum; group++)
            {
                for (int category = 0; category < intRawFreqgjc[group][j].Length; category++)
                {
                    if (intRawFreqgjc[group][j][category] > 0)
                    {
                        intUseItem[j] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the M-step for strModel: 1PL, 2PL and 3PL share M_step3PL, GRM and GRMA share
        /// M_stepGRM, and NRM has its own. Each one also updates kijun_All and MaxPara for the EM
        /// loop.
        /// </summary>
        private void RunMStep()
        {
            if (strModel == "GRM" || strModel == "GRMA")
            {
                M_stepGRM();
            }
            else if (strModel == "1PL" || strModel == "2PL" || strModel == "3PL")
            {
                M_step3PL();
            }
            else if (strModel == "NRM")
            {
                M_stepNRM();
            }
        }

        /// <summary>
        /// Runs the whole estimation on the UI thread, with DoEvents calls so the status box can
        /// repaint. It reads the prior, sets starting values, runs EM until kijun_All reaches
        /// EMCrit or EMRep cycles pass, and then writes the results. Any exception shows "Error!"
        /// and closes the window.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                textBlock9.Foreground = new SolidColorBrush(Colors.Red);
                textBlock9.Text = "Calculating!";
                textBlock9.Visibility = Visibility.Visible;
                strLog = "\r\n";
                strLog += "\r\n";
                strLog += "[Log]";
                strLog += "\r\nData File = " + DataFileBox.Text;
                strLog += "\r\nPrior distribution file = " + PreDistBox.Text;
                // booFixAll becomes true as soon as any single item is fixed.
                booFixAll = false;
                for (int item = 0; item < intAllItemNum; item++)
                {
                    if (booFix[item])
                    {
                        booFixAll = true;
                    }
                }
                DoEvents();
                StatusBox.Text = "";
                DoEvents();
                StartButton.Visibility = Visibility.Hidden;
                if (intLang == 0)
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "[Read prior distribution]\r\n";
                }
                else
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "事前分布読み込み\r\n";
                }
                StatusBox.ScrollToEnd();
                StatusBox.Text += "\r\n";
                DoEvents();
                // When the prior file is missing, the button and label are restored so the user
                // can retry without reloading the data.
                if (!ReadPreDist())
                {
                    StartButton.Visibility = Visibility.Visible;
                    textBlock9.Visibility = Visibility.Hidden;
                    return;
                }
                strLog += "\r\nNumber of quadrature points = " + intQuadNum.ToString();
                strLog += "\r\n";
                strLog += "\r\n";
                DoEvents();
                if (intLang == 0)
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "[Start calculation !]\r\n";
                }
                else
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "推定開始\r\n";
                }
                StatusBox.ScrollToEnd();
                DoEvents();
                // Environment.TickCount is in milliseconds and is used only for the elapsed-time
                // line.
                int startTime = Environment.TickCount;
                DoEvents();
                if (intLang == 0)
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "[Initial values of parameter]\r\n";
                }
                else
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "パラメタ初期値\r\n";
                }
                StatusBox.ScrollToEnd();
                DoEvents();
                // Starting values must exist before the first E-step, because E_step evaluates
                // probabilities from the current parameter arrays.
                SetItemPara();
                if (intLang == 0)
                {
                    StatusBox.Text += "[End calc initial value]\r\n";
                }
                else
                {
                    StatusBox.Text += "初期値計算\u3000終了\r\n";
                }
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                StatusBox.Text += "\r\n";
                DoEvents();
                kijun_All = 0.0;
                times_All = 0;
                // The Old arrays start at zero, so the first cycle's changes are measured against
                // zero.
                OldParaA = new double[intAllItemNum][];
                OldParaB = new double[intAllItemNum];
                OldParaC = new double[intAllItemNum];
                OldParaG = new double[intAllItemNum][];
                for (int item = 0; item < intAllItemNum; item++)
                {
                    OldParaA[item] = new double[dblParaA[item].Length];
                    OldParaG[item] = new double[dblParaG[item].Length];
                }
                // Starting at 1.0 guarantees entry to the loop, since both EMCrit choices are
                // below 1.
                kijun_All = 1.0;
                times_All = 0;
                MaxPara = 0;
                // With several groups, or with any fixed item, the prior weights are re-estimated
                // from the first cycle. With one free group, a first run keeps the file weights
                // fixed, and a second run then updates them from the converged parameters.
                bool singleFreeGroup = intGroupNum <= 1 && !booFixAll;
                if (!singleFreeGroup)
                {
                    booCheckPreDist = true;
                }
                // Each cycle resets kijun_All, fills n_jk and r_jkc from the current parameters,
                // and lets the M-step raise kijun_All to the largest change it records.
                while (kijun_All > EMCrit && times_All < EMRep)
                {
                    kijun_All = 0.0;
                    times_All++;
                    E_step();
                    RunMStep();
                }
                // The second pass restarts the cycle counter and threshold, and now lets each
                // M-step replace the prior weights.
                if (singleFreeGroup)
                {
                    booCheckPreDist = true;
                    if (intLang == 0)
                    {
                        StatusBox.Text += "[Estimation with updating the prior distribution]\r\n";
                        strLog += "[Estimation with updating the prior distribution]\r\n";
                    }
                    else
                    {
                        StatusBox.Text += "事前分布を更新しながら推定！\r\n";
                        strLog += "事前分布を更新しながら推定！\r\n";
                    }
                    DoEvents();
                    StatusBox.Text += "\r\n";
                    StatusBox.ScrollToEnd();
                    DoEvents();
                    kijun_All = 1.0;
                    times_All = 0;
                    while (kijun_All > EMCrit && times_All < EMRep)
                    {
                        kijun_All = 0.0;
                        times_All++;
                        E_step();
                        RunMStep();
                    }
                }
                // Switched off before output so that no later M-step call would alter the weights
                // that OutPut_File standardizes.
                booCheckPreDist = false;
                if (intLang == 0)
                {
                    StatusBox.Text = "[Write result]\r\n";
                }
                else
                {
                    StatusBox.Text = "結果\u3000書き込み\r\n";
                }
                DoEvents();
                StatusBox.ScrollToEnd();
                StatusBox.Text += "\r\n";
                DoEvents();
                OutPut_File();
                // Integer division reports whole seconds: 4500 ms is shown as 4 seconds.
                int elapsed = Environment.TickCount - startTime;
                StatusBox.Text += string.Format("Calclation time = {0} seconds", elapsed / 1000) + "\r\n";
                StatusBox.Text += "\r\n";
                StatusBox.ScrollToEnd();
                strLog += "\r\n";
                strLog += string.Format("Calclation time = {0} seconds", elapsed / 1000) + "\r\n";
                StatusBox.Text += "[END !!]\r\n";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                StartButton.Visibility = Visibility.Visible;
                textBlock9.Foreground = new SolidColorBrush(Colors.Black);
                textBlock9.Text = "Finished!";
                DoEvents();
            }
            catch
            {
                MessageBox.Show(this, "Error!");
                Owner.Show();
                Close();
            }
        }

        /// <summary>
        /// Reads the quadrature prior. The file is read twice: once to count lines, which gives the
        /// node count, and once to parse them. Each line is "node,weight". Returns false only when
        /// the file does not exist; a malformed number throws to the caller instead.
        /// </summary>
        public bool ReadPreDist()
        {
            string priorFile = PreDistBox.Text;
            if (intLang == 0)
            {
                StatusBox.Text += "\r\n";
                StatusBox.Text += "Prior distribution file = " + priorFile + "\r\n";
            }
            else
            {
                StatusBox.Text += "\r\n";
                StatusBox.Text += "事前分布ファイル\u3000＝\u3000" + priorFile + "\r\n";
            }
            StatusBox.SelectionStart = StatusBox.Text.Length;
            StatusBox.ScrollToEnd();
            if (File.Exists(priorFile))
            {
                using (StreamReader reader = new StreamReader(priorFile, Encoding.GetEncoding("Shift-JIS")))
                {
                    intQuadNum = 0;
                    while (reader.ReadLine() != null)
                    {
                        intQuadNum++;
                    }
                }
                dblPreDist = new double[intGroupNum, intQuadNum];
                dblPreDistP = new double[intGroupNum, intQuadNum];
                using (StreamReader reader = new StreamReader(priorFile, Encoding.GetEncoding("Shift-JIS")))
                {
                    for (int q = 0; q < intQuadNum; q++)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        int position = 0;
                        // Characters are collected up to the next comma or the end of the line,
                        // and then position skips the comma. For example, "-4.0,0.0001" gives node
                        // -4.0 and weight 0.0001, and anything after a second comma is ignored.
                        for (int field = 1; field < 3; field++)
                        {
                            string token = "";
                            while (position != line.Length && line.Substring(position, 1) != ",")
                            {
                                token += line.Substring(position, 1);
                                position++;
                            }
                            position++;
                            if (field == 1)
                            {
                                // The same node and weight go to every group, so all groups start
                                // from one prior.
                                for (int group = 0; group < intGroupNum; group++)
                                {
                                    dblPreDist[group, q] = Convert.ToDouble(token);
                                }
                            }
                            else
                            {
                                for (int group = 0; group < intGroupNum; group++)
                                {
                                    dblPreDistP[group, q] = Convert.ToDouble(token);
                                }
                            }
                        }
                    }
                }
                if (intLang == 0)
                {
                    StatusBox.Text += "\r\n";
                    StatusBox.Text += "Number of quadrature points = " + intQuadNum.ToString() + "\r\n";
                    return true;
                }
                StatusBox.Text += "\r\n";
                StatusBox.Text += "分割数は\u3000" + intQuadNum.ToString() + "でした．\r\n";
                return true;
            }
            if (intLang == 0)
            {
                MessageBox.Show(this, "No prior distribution file !");
                return false;
            }
            MessageBox.Show(this, "事前分布ファイルが見つかりません！");
            return false;
        }

        /// <summary>
        /// Computes starting values before the first E-step. For NRM it uses log ratios of category
        /// counts. For the other models it uses item-rest correlations turned into biserial-type
        /// coefficients, with normal thresholds for the locations. Items with an empty category are
        /// dropped here and marked for the observed-count caution in the output.
        /// </summary>
        public void SetItemPara()
        {
            try
            {
                double[] itemMean = new double[intAllItemNum];
                int[] totalScore = new int[intSubNum];
                double[] itemSD = new double[intAllItemNum];
                ItemResNum = new int[intAllItemNum];
                ItemResNum_jc = new int[intAllItemNum][];
                PrintItemRes = new int[intAllItemNum];
                intItemCateNum_jc = new int[intAllItemNum][];
                for (int item = 0; item < intAllItemNum; item++)
                {
                    // Both count arrays are sized dblParaG.Length + 1, the non-NRM category count;
                    // NRM uses only the first dblParaG.Length slots.
                    ItemResNum_jc[item] = new int[dblParaG[item].Length + 1];
                    intItemCateNum_jc[item] = new int[dblParaG[item].Length + 1];
                }
                if (strModel == "NRM")
                {
                    for (int subject = 0; subject < intSubNum; subject++)
                    {
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (intUseItem[item] != 0 && intData[subject, item] != 999)
                            {
                                intItemCateNum_jc[item][intData[subject, item]]++;
                                ItemResNum[item]++;
                            }
                        }
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0 && !booFix[item])
                        {
                            int lastCategory = dblParaG[item].Length - 1;
                            // Category 0 is the reference, with slope 0; every other category
                            // starts at slope 1. The last category's count cancels, so each
                            // intercept is ln(n_c / n_0): counts 20, 50 and 30 give 0, 0.916 and
                            // 0.405. A category with no answers drops the item.
                            for (int category = 0; category < dblParaA[item].Length; category++)
                            {
                                if (intItemCateNum_jc[item][category] == 0)
                                {
                                    intUseItem[item] = 0;
                                    PrintItemRes[item] = 1;
                                }
                                else
                                {
                                    if (category == 0)
                                    {
                                        dblParaA[item][category] = 0.0;
                                    }
                                    else
                                    {
                                        dblParaA[item][category] = 1.0;
                                    }
                                    dblParaG[item][category] = Math.Log(intItemCateNum_jc[item][category] / Convert.ToDouble(intItemCateNum_jc[item][lastCategory]))
                                        - Math.Log(intItemCateNum_jc[item][0] / Convert.ToDouble(intItemCateNum_jc[item][lastCategory]));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Per-item mean over non-omitted answers. totalScore sums only the items still
                    // in use at this point, which makes it the basis of the rest score below.
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        int count = 0;
                        if (intUseItem[item] != 0)
                        {
                            itemMean[item] = 0.0;
                            for (int subject = 0; subject < intSubNum; subject++)
                            {
                                if (intData[subject, item] != 999)
                                {
                                    itemMean[item] += intData[subject, item];
                                    totalScore[subject] += intData[subject, item];
                                    count++;
                                    ItemResNum_jc[item][intData[subject, item]]++;
                                }
                            }
                            itemMean[item] = itemMean[item] / count;
                            ItemResNum[item] = count;
                        }
                    }
                    for (int subject = 0; subject < intSubNum; subject++)
                    {
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (intUseItem[item] != 0 && intData[subject, item] != 999)
                            {
                                itemSD[item] += intData[subject, item] * intData[subject, item];
                            }
                        }
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            // SD is the square root of E[x²] minus the squared mean: answers 0, 1,
                            // 1, 2 give a mean of 1, E[x²] of 1.5, a variance of 0.5 and an SD of
                            // 0.707.
                            itemSD[item] = itemSD[item] / ItemResNum[item] - itemMean[item] * itemMean[item];
                            itemSD[item] = Math.Sqrt(itemSD[item]);
                            // An item with any empty category is dropped, intUseItemNum goes down,
                            // and the item is flagged for the observed-count caution.
                            for (int category = 0; category < dblParaG[item].Length + 1; category++)
                            {
                                if (ItemResNum_jc[item][category] == 0 && intUseItem[item] != 0)
                                {
                                    intUseItem[item] = 0;
                                    intUseItemNum--;
                                    PrintItemRes[item] = 1;
                                }
                            }
                        }
                    }
                    // Pearson correlation between each item's score and the rest score (total
                    // minus that item), computed over the examinees who answered it.
                    double[] itemRestCorrelation = new double[intAllItemNum];
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            double meanItem = 0.0;
                            double meanRest = 0.0;
                            double sdItem = 0.0;
                            double sdRest = 0.0;
                            int count = 0;
                            itemRestCorrelation[item] = 0.0;
                            for (int subject = 0; subject < intSubNum; subject++)
                            {
                                if (intData[subject, item] != 999)
                                {
                                    int score = intData[subject, item];
                                    int rest = totalScore[subject] - score;
                                    itemRestCorrelation[item] += score * rest;
                                    count++;
                                    meanItem += score;
                                    meanRest += rest;
                                    sdItem += score * score;
                                    sdRest += rest * rest;
                                }
                            }
                            meanItem /= count;
                            meanRest /= count;
                            sdItem = Math.Sqrt(sdItem / count - meanItem * meanItem);
                            sdRest = Math.Sqrt(sdRest / count - meanRest * meanRest);
                            itemRestCorrelation[item] = (itemRestCorrelation[item] / count - meanItem * meanRest) / (sdItem * sdRest);
                        }
                    }
                    // For each boundary k, the share of answers in categories 0 to k becomes a
                    // normal deviate through qnorm, and h gives the normal density at that point.
                    // A share of 0.5 gives z = 0 and a density of 0.399.
                    double[][] thresholdZ = new double[intAllItemNum][];
                    double[][] thresholdDensity = new double[intAllItemNum][];
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        thresholdZ[item] = new double[dblParaG[item].Length];
                        thresholdDensity[item] = new double[dblParaG[item].Length];
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            for (int k = 0; k < dblParaG[item].Length; k++)
                            {
                                for (int category = 0; category < k + 1; category++)
                                {
                                    thresholdZ[item][k] += Convert.ToDouble(ItemResNum_jc[item][category]);
                                }
                                thresholdZ[item][k] = thresholdZ[item][k] / Convert.ToDouble(ItemResNum[item]);
                                thresholdZ[item][k] = qnorm(thresholdZ[item][k]);
                                thresholdDensity[item][k] = h(thresholdZ[item][k]);
                            }
                        }
                    }
                    double[] biserial = new double[intAllItemNum];
                    double biserialSum = 0.0;
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            // Fixed items keep their slope and locations, and only their
                            // intercepts are rebuilt as g = -a*b.
                            if (booFix[item])
                            {
                                for (int k = 0; k < dblParaG[item].Length; k++)
                                {
                                    dblParaG[item][k] = -1.0 * dblParaA[item][0] * dblParaB[item][k];
                                }
                                fixParaA = dblParaA[item][0];
                            }
                            else
                            {
                                for (int k = 0; k < dblParaG[item].Length; k++)
                                {
                                    biserial[item] += thresholdDensity[item][k];
                                }
                                // Divides the item-rest correlation times the item SD by the
                                // summed threshold densities, capped at 0.95 so the slope formula
                                // stays finite. A value of 0.6 gives a = 0.6 / 0.8 = 0.75, and a
                                // threshold z of -0.3 gives b = -0.5 and g = 0.375.
                                biserial[item] = itemRestCorrelation[item] * itemSD[item] / biserial[item];
                                if (biserial[item] > 0.95)
                                {
                                    biserial[item] = 0.95;
                                }
                                dblParaA[item][0] = biserial[item] / Math.Sqrt(1.0 - biserial[item] * biserial[item]);
                                for (int k = 0; k < dblParaG[item].Length; k++)
                                {
                                    dblParaB[item][k] = thresholdZ[item][k] / biserial[item];
                                    dblParaG[item][k] = -1.0 * dblParaA[item][0] * dblParaB[item][k];
                                }
                                biserialSum += biserial[item];
                            }
                        }
                    }
                    // 1PL and GRMA need one common slope. It comes from the average coefficient
                    // converted to a slope and multiplied by 1.702; an average of 0.6 gives 0.75 ×
                    // 1.702 = 1.2765. If any item is fixed, every item takes fixParaA instead.
                    if (strModel == "1PL" || strModel == "GRMA")
                    {
                        biserialSum /= intUseItemNum;
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (booFixAll)
                            {
                                dblParaA[item][0] = fixParaA;
                            }
                            else
                            {
                                dblParaA[item][0] = biserialSum / Math.Sqrt(1.0 - biserialSum * biserialSum) * 1.702;
                            }
                        }
                    }
                    // With NALT = 5 each free item starts at c = 0.2.
                    if (strModel == "3PL")
                    {
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (!booFix[item])
                            {
                                dblParaC[item] = 1.0 / NALT;
                            }
                        }
                    }
                    DoEvents();
                }
            }
            catch
            {
                MessageBox.Show(this, "Fail to calculate initial values !");
            }
        }

        /// <summary>
        /// Expectation step. It finds each examinee's posterior over the quadrature nodes under the
        /// current parameters and adds it into r_jkc at the category answered, then sums n_jk and
        /// the -2 log likelihood. Every result array is reallocated on each call, so nothing
        /// carries over between cycles.
        /// </summary>
        public void E_step()
        {
            LogLikelihood = 0.0;
            n_jk = new double[intGroupNum, intAllItemNum, intQuadNum];
            r_jkc = new double[intGroupNum, intAllItemNum, intQuadNum][];
            double[,,][] probability = new double[intGroupNum, intAllItemNum, intQuadNum][];
            for (int group = 0; group < intGroupNum; group++)
            {
                for (int item = 0; item < intAllItemNum; item++)
                {
                    for (int q = 0; q < intQuadNum; q++)
                    {
                        r_jkc[group, item, q] = new double[dblParaG[item].Length + 1];
                        probability[group, item, q] = new double[dblParaG[item].Length + 1];
                    }
                }
            }
            double[] likelihood = new double[intQuadNum];
            double[] posterior = new double[intQuadNum];
            // Category probabilities depend only on group, item and node, so they are computed
            // once here rather than for every examinee.
            for (int q = 0; q < intQuadNum; q++)
            {
                for (int item = 0; item < intAllItemNum; item++)
                {
                    for (int group = 0; group < intGroupNum; group++)
                    {
                        double theta = dblPreDist[group, q];
                        if (strModel == "NRM")
                        {
                            for (int category = 0; category < dblParaG[item].Length; category++)
                            {
                                if (intUseItem[item] != 0)
                                {
                                    probability[group, item, q][category] = dblP_jcNRM(theta, item, category);
                                }
                            }
                        }
                        else
                        {
                            for (int category = 0; category < dblParaG[item].Length + 1; category++)
                            {
                                if (intUseItem[item] != 0)
                                {
                                    // The binary models have two categories: 0 takes 1 - P and 1
                                    // takes P, with the 3PL formula covering 1PL and 2PL when c is
                                    // zero.
                                    if (strModel == "1PL" || strModel == "2PL" || strModel == "3PL")
                                    {
                                        if (category == 0)
                                        {
                                            probability[group, item, q][category] = 1.0 - dbl3P(theta, dblParaA[item][0], dblParaG[item][0], dblParaC[item]);
                                        }
                                        else
                                        {
                                            probability[group, item, q][category] = dbl3P(theta, dblParaA[item][0], dblParaG[item][0], dblParaC[item]);
                                        }
                                    }
                                    else if (strModel == "GRM" || strModel == "GRMA")
                                    {
                                        // GRM and GRMA take differences of adjacent boundary
                                        // curves through dblP_jc.
                                        probability[group, item, q][category] = dblP_jc(theta, item, category);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            for (int subject = 0; subject < intSubNum; subject++)
            {
                int group = intGroup[subject];
                double marginal = 0.0;
                for (int q = 0; q < intQuadNum; q++)
                {
                    // The likelihood at each node is the product over the examinee's answered,
                    // usable items of the probability of the category given.
                    likelihood[q] = 1.0;
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0 && intData[subject, item] != 999)
                        {
                            likelihood[q] *= probability[group, item, q][intData[subject, item]];
                        }
                    }
                    // The posterior weight is the prior weight times the likelihood, and marginal
                    // is their sum over all nodes.
                    posterior[q] = dblPreDistP[group, q] * likelihood[q];
                    marginal += posterior[q];
                }
                for (int q = 0; q < intQuadNum; q++)
                {
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0 && intData[subject, item] != 999 && marginal != 0.0)
                        {
                            // With two nodes of weight 0.5 and likelihoods 0.2 and 0.6, the
                            // posteriors are 0.1 and 0.3 and the marginal is 0.4, so this examinee
                            // adds 0.25 and 0.75 to the answered category at those nodes. A zero
                            // marginal adds nothing.
                            r_jkc[group, item, q][intData[subject, item]] += posterior[q] / marginal;
                        }
                    }
                }
                if (marginal != 0.0)
                {
                    LogLikelihood += Math.Log(marginal);
                }
            }
            LogLikelihood = -2.0 * LogLikelihood;
            // n_jk is the expected number of answers at each node, summed over all categories of
            // r_jkc.
            for (int group = 0; group < intGroupNum; group++)
            {
                for (int item = 0; item < intAllItemNum; item++)
                {
                    for (int q = 0; q < intQuadNum; q++)
                    {
                        for (int category = 0; category < dblParaG[item].Length + 1; category++)
                        {
                            n_jk[group, item, q] += r_jkc[group, item, q][category];
                        }
                    }
                }
            }
            DoEvents();
            // The status box is replaced on each call, so it shows only the current cycle and the
            // M-step lines that follow.
            if (intLang == 0)
            {
                StatusBox.Text = times_All.ToString() + " times -2LogLikelihood = " + string.Format("{0:0.000}", LogLikelihood) + "\r\n";
                strLog += times_All.ToString() + " times -2LogLikelihood = " + LogLikelihood.ToString() + "\r\n";
                StatusBox.Text += times_All.ToString() + " times E-step End\r\n";
                strLog += times_All.ToString() + " times E-step End\r\n";
            }
            else
            {
                StatusBox.Text = times_All.ToString() + "回目 -2LogLikelihood = " + string.Format("{0:0.000}", LogLikelihood) + "\r\n";
                strLog += times_All.ToString() + "回目 -2LogLikelihood = " + LogLikelihood.ToString() + "\r\n";
                StatusBox.Text += times_All.ToString() + "回目 E-step 終了\r\n";
                strLog += times_All.ToString() + "回目 E-step 終了\r\n";
            }
            DoEvents();
            StatusBox.ScrollToEnd();
            DoEvents();
        }

        /// <summary>
        /// Re-estimates each group's weight at every node as the average, over usable items the
        /// group answered, of the expected count divided by that group's number of answers. For
        /// example, shares of 12/100 and 30/200 from two items average to 0.135. Items with no
        /// answers in the group, or not in use, are left out of both the sum and the divisor.
        /// </summary>
        private void UpdatePreDistP()
        {
            for (int group = 0; group < intGroupNum; group++)
            {
                for (int q = 0; q < intQuadNum; q++)
                {
                    int skipped = 0;
                    dblPreDistP[group, q] = 0.0;
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intGroupSubNum[item, group] == 0 || intUseItem[item] == 0)
                        {
                            skipped++;
                        }
                        else
                        {
                            dblPreDistP[group, q] += n_jk[group, item, q] / intGroupSubNum[item, group];
                        }
                    }
                    dblPreDistP[group, q] = dblPreDistP[group, q] / (intAllItemNum - skipped);
                }
            }
        }

        /// <summary>
        /// Writes the cycle's largest change and the item it came from to the status box and to
        /// strLog. MaxPara must already hold a 1-based item number.
        /// </summary>
        private void WriteMStepStatus()
        {
            if (intLang == 0)
            {
                StatusBox.Text += times_All.ToString() + " times M-step End\r\n";
                strLog += times_All.ToString() + " times M-step End\r\n";
                StatusBox.Text += "  Max Change = " + string.Format("{0:0.00000}", kijun_All) + " in " + strItemID[MaxPara - 1] + "\r\n";
                strLog += "  Max Change = " + kijun_All.ToString() + " in " + strItemID[MaxPara - 1] + "\r\n";
                StatusBox.Text += "\r\n";
                strLog += "\r\n";
            }
            else
            {
                StatusBox.Text += times_All.ToString() + "回目 M-step 終了\r\n";
                strLog += times_All.ToString() + "回目 M-step 終了\r\n";
                StatusBox.Text += "\u3000\u3000パラメタの最大変化\u3000" + string.Format("{0:0.00000}", kijun_All) + "  " + strItemID[MaxPara - 1] + "\r\n";
                strLog += "\u3000\u3000パラメタの最大変化\u3000" + kijun_All.ToString() + "  " + strItemID[MaxPara - 1] + "\r\n";
                StatusBox.Text += "\r\n";
                strLog += "\r\n";
            }
        }

        /// <summary>
        /// Keeps the first location within ±10; for example, 12.3 becomes 10. The SE is replaced by
        /// 9.9999 to mark the clamp.
        /// </summary>
        private void ClampLocation(int item)
        {
            if (dblParaB[item][0] > 10.0)
            {
                dblParaB[item][0] = 10.0;
                dblParaBSE[item][0] = 9.9999;
            }
            if (dblParaB[item][0] < -10.0)
            {
                dblParaB[item][0] = -10.0;
                dblParaBSE[item][0] = 9.9999;
            }
        }

        /// <summary>
        /// Newton-Raphson M-step for 1PL, 2PL and 3PL. Each iteration builds every item's gradient
        /// in (slope, intercept, asymptote) and two information matrices, one in intercept form and
        /// one in location form for the SEs. It inverts the part the model uses and steps each free
        /// item. It stops when no parameter moves more than MStepCrit or after MStepRep iterations,
        /// and then records the cycle's change against the Old arrays.
        /// </summary>
        public void M_step3PL()
        {
            double maxChange = 1.0;
            int iteration = 0;
            // Beta-prior shapes for the asymptote: with NALT = 5 these give 5 and 17, whose mode
            // (5 - 1) / (5 + 17 - 2) = 0.2 equals 1/NALT.
            double priorAlpha = 20.0 / NALT + 1.0;
            double priorBeta = 20.0 * (1.0 - 1.0 / NALT) + 1.0;
            while (maxChange > MStepCrit && iteration < MStepRep)
            {
                iteration++;
                maxChange = 0.0;
                double[] gradA = new double[intAllItemNum];
                double[] gradG = new double[intAllItemNum];
                double[] gradC = new double[intAllItemNum];
                double gradCommonA = 0.0;
                for (int item = 0; item < intAllItemNum; item++)
                {
                    if (intUseItem[item] != 0 && !booFix[item])
                    {
                        for (int group = 0; group < intGroupNum; group++)
                        {
                            for (int q = 0; q < intQuadNum; q++)
                            {
                                double theta = dblPreDist[group, q];
                                double p3 = dbl3P(theta, dblParaA[item][0], dblParaG[item][0], dblParaC[item]);
                                double p2 = dbl2P(theta, dblParaA[item][0], dblParaG[item][0]);
                                // Residual between the expected number of correct answers at this
                                // node and the number predicted by the current P.
                                double residual = r_jkc[group, item, q][1] - n_jk[group, item, q] * p3;
                                // The slope and intercept gradients convert the residual through
                                // dP/dz = (1 - c)·D·P2(1 - P2), divided by P3(1 - P3); the slope
                                // term carries an extra theta.
                                gradA[item] += residual / (p3 * (1.0 - p3)) * (1.0 - dblParaC[item]) * D * theta * p2 * (1.0 - p2);
                                if (strModel == "1PL")
                                {
                                    // 1PL has one slope shared by all items, so its gradient is
                                    // summed across items rather than kept per item.
                                    gradCommonA += residual * D * theta;
                                }
                                gradG[item] += residual / (p3 * (1.0 - p3)) * (1.0 - dblParaC[item]) * D * p2 * (1.0 - p2);
                                gradC[item] += residual / ((1.0 - dblParaC[item]) * p3);
                            }
                        }
                        if (strModel == "3PL")
                        {
                            // Adds the derivative of the log Beta density, which pulls c toward
                            // 1/NALT.
                            gradC[item] += (priorAlpha - 1.0) / dblParaC[item] - (priorBeta - 1.0) / (1.0 - dblParaC[item]);
                        }
                    }
                }
                double[][,] infoG = new double[intAllItemNum][,];
                double[][,] infoB = new double[intAllItemNum][,];
                double hessCommonA = 0.0;
                for (int item = 0; item < intAllItemNum; item++)
                {
                    infoG[item] = new double[3, 3];
                    infoB[item] = new double[3, 3];
                }
                for (int item = 0; item < intAllItemNum; item++)
                {
                    double[,] mg = infoG[item];
                    double[,] mb = infoB[item];
                    if (intUseItem[item] != 0 && !booFix[item])
                    {
                        double a = dblParaA[item][0];
                        double b = dblParaB[item][0];
                        double c = dblParaC[item];
                        for (int group = 0; group < intGroupNum; group++)
                        {
                            for (int q = 0; q < intQuadNum; q++)
                            {
                                double theta = dblPreDist[group, q];
                                double nk = n_jk[group, item, q];
                                double p3 = dbl3P(theta, a, dblParaG[item][0], c);
                                double p2 = dbl2P(theta, a, dblParaG[item][0]);
                                if (strModel == "1PL")
                                {
                                    hessCommonA += D * D * theta * theta * p3 * (1.0 - p3) * -1.0 * nk;
                                }
                                // mg holds second derivatives in (slope, intercept, asymptote)
                                // order, and mb holds the same model written with the location b
                                // in place of the intercept; mb supplies the slope, location and
                                // asymptote SEs.
                                mg[0, 0] += D * D * theta * theta * (p3 - c) / ((1.0 - c) * (1.0 - c)) * (1.0 - p3) / (p3 * p3) * (-1.0 * nk * p3 * p3 + nk * p3 * c);
                                mg[0, 1] += D * D * theta * -1.0 * nk * (p3 - c) / p3 * p2 * (1.0 - p2);
                                mg[0, 2] += -1.0 * D * nk * theta * p2 * (1.0 - p2) / p3;
                                mg[1, 1] += D * D * (p3 - c) / ((1.0 - c) * (1.0 - c)) * (1.0 - p3) / (p3 * p3) * (-1.0 * nk * p3 * p3 + nk * p3 * c);
                                mg[1, 2] += -1.0 * nk * D / p3 * p2 * (1.0 - p2);
                                mg[2, 2] += -1.0 * nk * (1.0 - p3) / ((1.0 - c) * (1.0 - c) * p3);
                                mb[0, 0] += D * D * (theta - b) * (theta - b) * (p3 - c) / ((1.0 - c) * (1.0 - c)) * (1.0 - p3) / (p3 * p3) * (-1.0 * nk * p3 * p3 + nk * p3 * c);
                                mb[0, 1] += D * D * (theta - b) * a * nk * (p3 - c) / p3 * p2 * (1.0 - p2);
                                mb[0, 2] += -1.0 * D * nk * (theta - b) * p2 * (1.0 - p2) / p3;
                                mb[1, 1] += D * D * (p3 - c) / ((1.0 - c) * (1.0 - c)) * (1.0 - p3) / (p3 * p3) * (-1.0 * nk * p3 * p3 + nk * p3 * c) * a * a;
                                mb[1, 2] += a * nk * D / p3 * p2 * (1.0 - p2);
                                mb[2, 2] += -1.0 * nk * (1.0 - p3) / ((1.0 - c) * (1.0 - c) * p3);
                            }
                        }
                        if (strModel == "3PL")
                        {
                            // Adds the Beta prior's second derivative to the asymptote diagonal of
                            // both matrices.
                            mg[2, 2] += -(priorAlpha - 1.0) / (c * c) + (priorBeta - 1.0) / ((1.0 - c) * (1.0 - c));
                            mb[2, 2] += -(priorAlpha - 1.0) / (c * c) + (priorBeta - 1.0) / ((1.0 - c) * (1.0 - c));
                        }
                    }
                    // Only the upper triangle was summed, so it is mirrored to make the matrices
                    // symmetric before inversion.
                    mg[1, 0] = mg[0, 1];
                    mg[2, 0] = mg[0, 2];
                    mg[2, 1] = mg[1, 2];
                    mb[1, 0] = mb[0, 1];
                    mb[2, 0] = mb[0, 2];
                    mb[2, 1] = mb[1, 2];
                    // 1PL inverts just the intercept diagonal, as a scalar. 2PL passes the 3 by 3
                    // matrices with n = 2, and revMat reads only the top-left block, so only the
                    // slope-intercept part is inverted. 3PL inverts the full matrices.
                    if (strModel == "1PL")
                    {
                        mg[1, 1] = 1.0 / mg[1, 1];
                        mb[1, 1] = 1.0 / mb[1, 1];
                    }
                    else if (strModel == "2PL")
                    {
                        double[,] inverse = revMat(mg, 2);
                        mg[0, 0] = inverse[0, 0];
                        mg[1, 0] = inverse[1, 0];
                        mg[0, 1] = inverse[0, 1];
                        mg[1, 1] = inverse[1, 1];
                        inverse = revMat(mb, 2);
                        mb[0, 0] = inverse[0, 0];
                        mb[1, 0] = inverse[1, 0];
                        mb[0, 1] = inverse[0, 1];
                        mb[1, 1] = inverse[1, 1];
                    }
                    else if (strModel == "3PL")
                    {
                        infoG[item] = revMat(mg, 3);
                        infoB[item] = revMat(mb, 3);
                    }
                }
                double oldValue;
                // The common 1PL slope takes one scalar Newton step from the summed gradient and
                // curvature. It is stored on item 0, and a value below 0.1 is reset to 0.15 with
                // the SE marker.
                if (strModel == "1PL" && !booFixAll)
                {
                    oldValue = dblParaA[0][0];
                    dblParaA[0][0] = dblParaA[0][0] - gradCommonA / hessCommonA;
                    dblParaASE[0][0] = Math.Sqrt(-1.0 / hessCommonA);
                    if (dblParaA[0][0] < 0.1)
                    {
                        dblParaA[0][0] = 0.15;
                        dblParaASE[0][0] = 9.9999;
                    }
                    if (Math.Abs(oldValue - dblParaA[0][0]) > maxChange)
                    {
                        maxChange = Math.Abs(oldValue - dblParaA[0][0]);
                    }
                }
                for (int item = 0; item < intAllItemNum; item++)
                {
                    double[,] mg = infoG[item];
                    double[,] mb = infoB[item];
                    if (intUseItem[item] != 0 && !booFix[item])
                    {
                        if (strModel == "1PL")
                        {
                            // Item 0 already holds the common slope; every other item copies it
                            // and its SE.
                            if (item != 0)
                            {
                                dblParaA[item][0] = dblParaA[0][0];
                                dblParaASE[item][0] = dblParaASE[0][0];
                            }
                            oldValue = dblParaB[item][0];
                            // Steps the intercept, then derives b = -g/a, so the location always
                            // follows the current slope.
                            dblParaG[item][0] = dblParaG[item][0] - mg[1, 1] * gradG[item];
                            dblParaGSE[item][0] = Math.Sqrt(mg[1, 1] * -1.0);
                            dblParaB[item][0] = -1.0 * dblParaG[item][0] / dblParaA[item][0];
                            dblParaBSE[item][0] = Math.Sqrt(mb[1, 1] * -1.0);
                            ClampLocation(item);
                            if (Math.Abs(oldValue - dblParaB[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaB[item][0]);
                            }
                        }
                        else if (strModel == "2PL")
                        {
                            oldValue = dblParaA[item][0];
                            // 2PL steps the slope and intercept together, each using a row of the
                            // inverted 2 by 2 matrix times the two gradients.
                            dblParaA[item][0] = dblParaA[item][0] - (mg[0, 0] * gradA[item] + mg[0, 1] * gradG[item]);
                            dblParaASE[item][0] = Math.Sqrt(mb[0, 0] * -1.0);
                            if (dblParaA[item][0] < 0.1)
                            {
                                dblParaA[item][0] = 0.15;
                                dblParaASE[item][0] = 9.9999;
                            }
                            if (Math.Abs(oldValue - dblParaA[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaA[item][0]);
                            }
                            oldValue = dblParaG[item][0];
                            dblParaG[item][0] = dblParaG[item][0] - (mg[1, 0] * gradA[item] + mg[1, 1] * gradG[item]);
                            dblParaGSE[item][0] = Math.Sqrt(mg[1, 1] * -1.0);
                            dblParaB[item][0] = -1.0 * dblParaG[item][0] / dblParaA[item][0];
                            dblParaBSE[item][0] = Math.Sqrt(mb[1, 1] * -1.0);
                            ClampLocation(item);
                            if (Math.Abs(oldValue - dblParaG[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaG[item][0]);
                            }
                        }
                        else if (strModel == "3PL")
                        {
                            oldValue = dblParaA[item][0];
                            // 3PL steps all three parameters, each using a row of the inverted 3
                            // by 3 matrix times the three gradients.
                            dblParaA[item][0] = dblParaA[item][0] - (mg[0, 0] * gradA[item] + mg[0, 1] * gradG[item] + mg[0, 2] * gradC[item]);
                            dblParaASE[item][0] = Math.Sqrt(mb[0, 0] * -1.0);
                            if (dblParaA[item][0] < 0.1)
                            {
                                dblParaA[item][0] = 0.15;
                                dblParaASE[item][0] = 9.9999;
                            }
                            if (Math.Abs(oldValue - dblParaA[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaA[item][0]);
                            }
                            oldValue = dblParaC[item];
                            dblParaC[item] = dblParaC[item] - (mg[2, 0] * gradA[item] + mg[2, 1] * gradG[item] + mg[2, 2] * gradC[item]);
                            // Keeps the asymptote within [0.01, 0.5]: a negative step result
                            // becomes 0.01 and anything above 0.5 becomes 0.5.
                            if (dblParaC[item] < 0.0)
                            {
                                dblParaC[item] = 0.01;
                            }
                            if (dblParaC[item] > 0.5)
                            {
                                dblParaC[item] = 0.5;
                            }
                            dblParaCSE[item] = Math.Sqrt(mb[2, 2] * -1.0);
                            if (Math.Abs(oldValue - dblParaC[item]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaC[item]);
                            }
                            oldValue = dblParaB[item][0];
                            dblParaG[item][0] = dblParaG[item][0] - (mg[1, 0] * gradA[item] + mg[1, 1] * gradG[item] + mg[1, 2] * gradC[item]);
                            dblParaGSE[item][0] = Math.Sqrt(mg[1, 1] * -1.0);
                            dblParaB[item][0] = -1.0 * dblParaG[item][0] / dblParaA[item][0];
                            dblParaBSE[item][0] = Math.Sqrt(mb[1, 1] * -1.0);
                            ClampLocation(item);
                            if (Math.Abs(oldValue - dblParaB[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaB[item][0]);
                            }
                        }
                    }
                    // A NaN parameter ends the whole process through Environment.Exit after the
                    // message, so no result files are written.
                    if (double.IsNaN(dblParaA[item][0]) | double.IsNaN(dblParaB[item][0]) | double.IsNaN(dblParaC[item]))
                    {
                        if (intLang == 0)
                        {
                            MessageBox.Show(this, strItemID[item] + "is not converged. \r\nCheck P.BIS, etc.", "Fail !");
                        }
                        else
                        {
                            MessageBox.Show(this, strItemID[item] + " で収束しませんでした。\r\nP.BISなどを確認してください。", "推定失敗");
                        }
                        Environment.Exit(0);
                    }
                }
            }
            // The prior weights are refreshed once per M-step call, after all Newton iterations,
            // from the E-step's expected counts.
            if (booCheckPreDist)
            {
                UpdatePreDistP();
            }
            // Records the largest change in slope, first location or asymptote since the last
            // cycle, and then stores the current values for the next comparison.
            for (int item = 0; item < intAllItemNum; item++)
            {
                if (intUseItem[item] != 0)
                {
                    if (Math.Abs(dblParaA[item][0] - OldParaA[item][0]) > kijun_All)
                    {
                        kijun_All = Math.Abs(dblParaA[item][0] - OldParaA[item][0]);
                        MaxPara = item + 1;
                    }
                    if (Math.Abs(dblParaB[item][0] - OldParaB[item]) > kijun_All)
                    {
                        kijun_All = Math.Abs(dblParaB[item][0] - OldParaB[item]);
                        MaxPara = item + 1;
                    }
                    if (Math.Abs(dblParaC[item] - OldParaC[item]) > kijun_All)
                    {
                        kijun_All = Math.Abs(dblParaC[item] - OldParaC[item]);
                        MaxPara = item + 1;
                    }
                    OldParaA[item][0] = dblParaA[item][0];
                    OldParaB[item] = dblParaB[item][0];
                    OldParaC[item] = dblParaC[item];
                }
            }
            LogLikelihood = -2.0 * LogLikelihood;
            DoEvents();
            WriteMStepStatus();
            StatusBox.ScrollToEnd();
        }

        /// <summary>
        /// Two-parameter logistic in intercept form: with a = 1, g = 0 and theta = 0 it returns
        /// 0.5.
        /// </summary>
        public double dbl2P(double theta, double a, double g)
        {
            return 1.0 / (1.0 + Math.Exp(-1.0 * D * (a * theta + g)));
        }

        /// <summary>
        /// Adds a floor c to the logistic: with c = 0.2 and the same values as above it returns 0.2
        /// + 0.8 × 0.5 = 0.6.
        /// </summary>
        public double dbl3P(double theta, double a, double g, double c)
        {
            return c + (1.0 - c) * (1.0 / (1.0 + Math.Exp(-1.0 * D * (a * theta + g))));
        }

        /// <summary>
        /// Boundary curve k of a graded item, the probability of answering above category k.
        /// </summary>
        private double CumulativeP(double theta, int item, int k)
        {
            return 1.0 / (1.0 + Math.Exp(-1.0 * D * (dblParaA[item][0] * theta + dblParaG[item][k])));
        }

        /// <summary>
        /// Newton-Raphson M-step for the graded models. For each free item it builds the gradient
        /// over (slope, intercept 1..K) and a (K+1) by (K+1) information matrix in intercept form,
        /// plus one in location form for the SEs, then steps all parameters together. GRMA leaves
        /// the slope out of the per-item matrix and instead updates one common slope from the
        /// gradient and curvature summed across items.
        /// </summary>
        public void M_stepGRM()
        {
            double maxChange = 1.0;
            int iteration = 0;
            double gradCommonA = 0.0;
            double hessCommonA = 0.0;
            while (maxChange > MStepCrit && iteration < MStepRep)
            {
                iteration++;
                maxChange = 0.0;
                gradCommonA = 0.0;
                hessCommonA = 0.0;
                double[] gradA = new double[intAllItemNum];
                double[][] gradG = new double[intAllItemNum][];
                double[][,] infoG = new double[intAllItemNum][,];
                double[][,] inverseG = new double[intAllItemNum][,];
                double[][,] infoB = new double[intAllItemNum][,];
                double[][,] inverseB = new double[intAllItemNum][,];
                for (int item = 0; item < intAllItemNum; item++)
                {
                    // K locations mean K+1 categories: 3 locations give a 4 by 4 matrix, with row
                    // 0 for the slope and rows 1 to 3 for the intercepts.
                    int locationCount = dblParaG[item].Length;
                    int categoryCount = locationCount + 1;
                    gradG[item] = new double[locationCount];
                    infoG[item] = new double[categoryCount, categoryCount];
                    inverseG[item] = new double[categoryCount, categoryCount];
                    infoB[item] = new double[categoryCount, categoryCount];
                    inverseB[item] = new double[categoryCount, categoryCount];
                    if (intUseItem[item] != 0 && !booFix[item])
                    {
                        double slope = dblParaA[item][0];
                        for (int group = 0; group < intGroupNum; group++)
                        {
                            for (int q = 0; q < intQuadNum; q++)
                            {
                                double theta = dblPreDist[group, q];
                                double nk = n_jk[group, item, q];
                                double[] r = r_jkc[group, item, q];
                                for (int c = 0; c < categoryCount; c++)
                                {
                                    double pc = dblP_jc(theta, item, c);
                                    // Category c lies between boundary c - 1 and boundary c. The
                                    // outer categories use 1 and 0 as the missing boundaries, so
                                    // their probability reduces to one curve.
                                    double upper = c == 0 ? 1.0 : CumulativeP(theta, item, c - 1);
                                    double lower = c == locationCount ? 0.0 : CumulativeP(theta, item, c);
                                    // Slope gradient: the observed expected count over P times
                                    // dP/dslope. It is also summed into gradCommonA for the GRMA
                                    // common slope.
                                    double slopeGrad = -1.0 * D * theta * r[c] / pc * (upper * (1.0 - upper) - lower * (1.0 - lower));
                                    gradA[item] += slopeGrad;
                                    gradCommonA += slopeGrad;
                                    double slopeInfo = -1.0 * nk * theta * theta * (upper * (1.0 - upper) - lower * (1.0 - lower)) * (upper * (1.0 - upper) - lower * (1.0 - lower)) * D * D * (1.0 / pc);
                                    infoG[item][0, 0] += slopeInfo;
                                    hessCommonA += slopeInfo;
                                    infoB[item][0, 0] += slopeInfo;
                                    if (c != locationCount)
                                    {
                                        double pNext = dblP_jc(theta, item, c + 1);
                                        double lowerNext = c + 1 > locationCount - 1 ? 0.0 : CumulativeP(theta, item, c + 1);
                                        // Intercept k appears in categories k and k + 1 with
                                        // opposite signs, so its gradient compares the
                                        // observed-to-predicted ratios of those two categories.
                                        gradG[item][c] += D * lower * (1.0 - lower) * (r[c] / pc - r[c + 1] / pNext);
                                        double cross = D * D * nk * lower * (1.0 - lower) * theta * ((upper * (1.0 - upper) - lower * (1.0 - lower)) / pc - (lower * (1.0 - lower) - lowerNext * (1.0 - lowerNext)) / pNext);
                                        infoG[item][0, c + 1] += cross;
                                        // The location-form matrix scales each intercept entry by
                                        // -slope, or slope squared on the intercept block, because
                                        // g = -a*b.
                                        infoB[item][0, c + 1] += cross * -1.0 * slope;
                                        double diagonal = -1.0 * D * D * nk * lower * (1.0 - lower) * lower * (1.0 - lower) * (1.0 / pc + 1.0 / pNext);
                                        infoG[item][c + 1, c + 1] += diagonal;
                                        infoB[item][c + 1, c + 1] += diagonal * slope * slope;
                                        // Adjacent intercepts share category k + 1, which gives
                                        // the only non-zero off-diagonal entries in the intercept
                                        // block.
                                        if (c + 2 <= locationCount)
                                        {
                                            double neighbour = D * D * nk * lower * (1.0 - lower) * lowerNext * (1.0 - lowerNext) * (1.0 / pNext);
                                            infoG[item][c + 1, c + 2] += neighbour;
                                            infoB[item][c + 1, c + 2] += neighbour * slope * slope;
                                        }
                                    }
                                }
                            }
                        }
                        // Only the upper triangle was accumulated, so it is mirrored to make the
                        // matrices symmetric.
                        for (int row = 0; row < categoryCount; row++)
                        {
                            for (int col = row + 1; col < categoryCount; col++)
                            {
                                infoG[item][col, row] = infoG[item][row, col];
                                infoB[item][col, row] = infoB[item][row, col];
                            }
                        }
                        // GRMA drops row and column 0 (the slope) and inverts only the K by K
                        // intercept block.
                        if (strModel == "GRMA")
                        {
                            double[,] fullG = infoG[item];
                            double[,] fullB = infoB[item];
                            infoG[item] = new double[locationCount, locationCount];
                            infoB[item] = new double[locationCount, locationCount];
                            for (int row = 0; row < locationCount; row++)
                            {
                                for (int col = 0; col < locationCount; col++)
                                {
                                    infoG[item][row, col] = fullG[row + 1, col + 1];
                                    infoB[item][row, col] = fullB[row + 1, col + 1];
                                }
                            }
                            inverseG[item] = revMat(infoG[item], locationCount);
                            inverseB[item] = revMat(infoB[item], locationCount);
                        }
                        else
                        {
                            inverseG[item] = revMat(infoG[item], categoryCount);
                            inverseB[item] = revMat(infoB[item], categoryCount);
                        }
                        double oldValue;
                        double step;
                        double[] gradient = new double[categoryCount];
                        // Assembles the gradient in matrix order: index 0 for the slope and index
                        // k for intercept k - 1.
                        for (int k = 0; k < categoryCount; k++)
                        {
                            if (k == 0)
                            {
                                gradient[k] = gradA[item];
                            }
                            else
                            {
                                gradient[k] = gradG[item][k - 1];
                            }
                        }
                        // GRM moves the slope by row 0 of the inverse times the gradient, with a
                        // floor of 0.1 marked by the SE value 9.9999.
                        if (strModel != "GRMA")
                        {
                            oldValue = dblParaA[item][0];
                            step = 0.0;
                            for (int k = 0; k < categoryCount; k++)
                            {
                                step += inverseG[item][0, k] * gradient[k];
                            }
                            dblParaA[item][0] = dblParaA[item][0] + step;
                            dblParaASE[item][0] = Math.Sqrt(-1.0 * inverseG[item][0, 0]);
                            if (dblParaA[item][0] < 0.1)
                            {
                                dblParaA[item][0] = 0.1;
                                dblParaASE[item][0] = 9.9999;
                            }
                            if (Math.Abs(oldValue - dblParaA[item][0]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValue - dblParaA[item][0]);
                            }
                        }
                        // GRMA steps only the intercepts, using the reduced inverse, whose index l
                        // matches gradient index l + 1.
                        if (strModel == "GRMA")
                        {
                            for (int k = 0; k < locationCount; k++)
                            {
                                oldValue = dblParaG[item][k];
                                step = 0.0;
                                for (int l = 0; l < locationCount; l++)
                                {
                                    step += inverseG[item][k, l] * gradient[l + 1];
                                }
                                dblParaG[item][k] = dblParaG[item][k] + step;
                                dblParaB[item][k] = -1.0 * dblParaG[item][k] / dblParaA[item][0];
                                dblParaGSE[item][k] = Math.Sqrt(-1.0 * inverseG[item][k, k]);
                                dblParaBSE[item][k] = Math.Sqrt(-1.0 * inverseB[item][k, k]);
                                if (Math.Abs(oldValue - dblParaG[item][k]) > maxChange)
                                {
                                    maxChange = Math.Abs(oldValue - dblParaG[item][k]);
                                }
                            }
                        }
                        else
                        {
                            // GRM steps intercept k - 1 using row k of the full inverse, and then
                            // updates b = -g/a with the slope as just changed.
                            for (int k = 1; k < categoryCount; k++)
                            {
                                oldValue = dblParaG[item][k - 1];
                                step = 0.0;
                                for (int l = 0; l < categoryCount; l++)
                                {
                                    step += inverseG[item][k, l] * gradient[l];
                                }
                                dblParaG[item][k - 1] = dblParaG[item][k - 1] + step;
                                dblParaB[item][k - 1] = -1.0 * dblParaG[item][k - 1] / dblParaA[item][0];
                                dblParaGSE[item][k - 1] = Math.Sqrt(-1.0 * inverseG[item][k, k]);
                                dblParaBSE[item][k - 1] = Math.Sqrt(-1.0 * inverseB[item][k, k]);
                                if (Math.Abs(oldValue - dblParaG[item][k - 1]) > maxChange)
                                {
                                    maxChange = Math.Abs(oldValue - dblParaG[item][k - 1]);
                                }
                            }
                        }
                    }
                    // This tracking runs inside every Newton iteration, so kijun_All becomes the
                    // largest single-iteration change of this M-step call, and the Old values move
                    // along with each iteration.
                    if (strModel == "GRMA")
                    {
                        if (Math.Abs(dblParaA[item][0] - OldParaA[item][0]) > kijun_All)
                        {
                            kijun_All = Math.Abs(dblParaA[item][0] - OldParaA[item][0]);
                            MaxPara = item + 1;
                        }
                        OldParaA[item][0] = dblParaA[item][0];
                    }
                    for (int k = 0; k < dblParaG[item].Length; k++)
                    {
                        if (Math.Abs(dblParaG[item][k] - OldParaG[item][k]) > kijun_All)
                        {
                            kijun_All = Math.Abs(dblParaG[item][k] - OldParaG[item][k]);
                            MaxPara = item + 1;
                        }
                        OldParaG[item][k] = dblParaG[item][k];
                    }
                }
                // After every item has been processed, GRMA takes one scalar step on the common
                // slope, floors it at 0.1 and copies it to all other items.
                if (strModel == "GRMA" && !booFixAll)
                {
                    double oldSlope = dblParaA[0][0];
                    dblParaA[0][0] = dblParaA[0][0] + gradCommonA / hessCommonA;
                    dblParaASE[0][0] = Math.Sqrt(-1.0 / hessCommonA);
                    if (dblParaA[0][0] < 0.1)
                    {
                        dblParaA[0][0] = 0.1;
                        dblParaASE[0][0] = 9.9999;
                    }
                    if (Math.Abs(oldSlope - dblParaA[0][0]) > maxChange)
                    {
                        maxChange = Math.Abs(oldSlope - dblParaA[0][0]);
                    }
                    for (int item = 1; item < intAllItemNum; item++)
                    {
                        dblParaA[item][0] = dblParaA[0][0];
                        dblParaASE[item][0] = dblParaASE[0][0];
                    }
                }
            }
            if (booCheckPreDist)
            {
                UpdatePreDistP();
            }
            DoEvents();
            WriteMStepStatus();
            StatusBox.ScrollToEnd();
        }

        /// <summary>
        /// Probability of category c. For 3PL it uses the asymptote formula, with 0 taking 1 - P.
        /// Otherwise it takes differences of adjacent boundary curves: with 3 intercepts, c = 0
        /// gives 1 - P*0, c = 3 gives P*2, and c = 1 gives P*0 - P*1. With one intercept this is
        /// the plain binary logistic used for 1PL and 2PL.
        /// </summary>
        public double dblP_jc(double theta, int j, int c)
        {
            double probability;
            if (strModel == "3PL")
            {
                probability = dbl3P(theta, dblParaA[j][0], dblParaG[j][0], dblParaC[j]);
                return c == 0 ? 1.0 - probability : probability;
            }
            if (c == 0)
            {
                probability = 1.0 - 1.0 / (1.0 + Math.Exp(-1.0 * D * (dblParaA[j][0] * theta + dblParaG[j][c])));
            }
            else if (c == dblParaG[j].Length)
            {
                probability = 1.0 / (1.0 + Math.Exp(-1.0 * D * (dblParaA[j][0] * theta + dblParaG[j][c - 1])));
            }
            else
            {
                probability = 1.0 / (1.0 + Math.Exp(-1.0 * D * (dblParaA[j][0] * theta + dblParaG[j][c - 1])))
                    - 1.0 / (1.0 + Math.Exp(-1.0 * D * (dblParaA[j][0] * theta + dblParaG[j][c])));
            }
            return probability;
        }

        /// <summary>
        /// Derivative with respect to theta of the log probability of answering c, used by the
        /// scoring in OutPut_File. The graded branch works from the locations dblParaB rather than
        /// the intercepts; the 3PL branch treats c as the 0 or 1 answer.
        /// </summary>
        public double dblFunctionLnP_jc(double theta, int j, int c)
        {
            if (strModel == "3PL")
            {
                double p3 = dbl3P(theta, dblParaA[j][0], dblParaG[j][0], dblParaC[j]);
                return D * dblParaA[j][0] * (c - p3) * (p3 - dblParaC[j]) / ((1.0 - dblParaC[j]) * p3);
            }
            double probability = dblP_jc(theta, j, c);
            double lower;
            double upper;
            if (c == 0)
            {
                lower = 1.0 / (1.0 + Math.Exp(-1.0 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
                upper = 1.0;
            }
            else if (c == dblParaB[j].Length)
            {
                lower = 0.0;
                upper = 1.0 / (1.0 + Math.Exp(-1.0 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
            }
            else
            {
                lower = 1.0 / (1.0 + Math.Exp(-1.0 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
                upper = 1.0 / (1.0 + Math.Exp(-1.0 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
            }
            return 1.0 / probability * D * dblParaA[j][0] * (upper * (1.0 - upper) - lower * (1.0 - lower));
        }

        /// <summary>
        /// Newton-Raphson M-step for the nominal model, run item by item until that item's change
        /// falls to MStepCrit or MStepRep iterations pass. Category 0's slope and intercept are
        /// held at their starting values as the reference, so only the other entries are stepped.
        /// The code relies on slope and intercept counts being equal, as ReadData's NRM allocation
        /// makes them.
        /// </summary>
        public void M_stepNRM()
        {
            for (int item = 0; item < intAllItemNum; item++)
            {
                double maxChange = 1.0;
                int iteration = 0;
                while (maxChange > MStepCrit && iteration < MStepRep)
                {
                    iteration++;
                    maxChange = 0.0;
                    int slopeCount = dblParaA[item].Length;
                    int interceptCount = dblParaG[item].Length;
                    int paraCount = slopeCount + interceptCount;
                    double[] gradient = new double[paraCount];
                    double[,] hessian = new double[paraCount, paraCount];
                    if (intUseItem[item] != 0 && !booFix[item])
                    {
                        for (int group = 0; group < intGroupNum; group++)
                        {
                            for (int q = 0; q < intQuadNum; q++)
                            {
                                double theta = dblPreDist[group, q];
                                double nk = n_jk[group, item, q];
                                for (int k = 0; k < slopeCount; k++)
                                {
                                    double p = dblP_jcNRM(theta, item, k);
                                    // The gradient is expected minus observed: nk·P - r for the
                                    // intercept and theta times that for the slope, for each
                                    // category.
                                    gradient[k] += theta * (p * nk - r_jkc[group, item, q][k]);
                                    gradient[k + slopeCount] += p * nk - r_jkc[group, item, q][k];
                                }
                                for (int k = 0; k < interceptCount; k++)
                                {
                                    for (int l = 0; l < interceptCount; l++)
                                    {
                                        double pk = dblP_jcNRM(theta, item, k);
                                        double pl = dblP_jcNRM(theta, item, l);
                                        // The information is nk·P(1 - P) on the diagonal and
                                        // -nk·Pk·Pl off it, with theta² for the slope block and
                                        // theta for the slope-intercept block.
                                        if (k == l)
                                        {
                                            hessian[k, l] += theta * theta * nk * pk * (1.0 - pk);
                                            hessian[k + interceptCount, l] += theta * nk * pk * (1.0 - pk);
                                            hessian[k, l + interceptCount] += theta * nk * pk * (1.0 - pk);
                                            hessian[k + interceptCount, l + interceptCount] += nk * pk * (1.0 - pk);
                                        }
                                        else
                                        {
                                            hessian[k, l] += theta * theta * -1.0 * nk * pk * pl;
                                            hessian[k + interceptCount, l] += theta * -1.0 * nk * pk * pl;
                                            hessian[k, l + interceptCount] += theta * -1.0 * nk * pk * pl;
                                            hessian[k + interceptCount, l + interceptCount] += -1.0 * nk * pk * pl;
                                        }
                                    }
                                }
                            }
                        }
                        // Removes category 0 from both halves. With 3 categories, the 6 parameters
                        // shrink to 4: rows 0-1 are slopes 1-2 and rows 2-3 are intercepts 1-2.
                        double[] reducedGradient = new double[paraCount - 2];
                        int row = 0;
                        for (int k = 1; k < slopeCount; k++)
                        {
                            reducedGradient[row] = gradient[k];
                            reducedGradient[row + slopeCount - 1] = gradient[k + slopeCount];
                            row++;
                        }
                        // Only the slope-slope and intercept-intercept blocks are copied, so the
                        // reduced matrix is block diagonal and the two parameter kinds are stepped
                        // independently.
                        double[,] reducedHessian = new double[paraCount - 2, paraCount - 2];
                        row = 0;
                        for (int k = 1; k < slopeCount; k++)
                        {
                            int col = 0;
                            for (int l = 1; l < slopeCount; l++)
                            {
                                reducedHessian[row, col] = hessian[k, l];
                                reducedHessian[row + slopeCount - 1, col + slopeCount - 1] = hessian[k + slopeCount, l + slopeCount];
                                col++;
                            }
                            row++;
                        }
                        double[,] inverse = revMat(reducedHessian, paraCount - 2);
                        double[] oldValues = new double[slopeCount];
                        double step;
                        // The gradient is expected minus observed and the matrix is positive
                        // information, so subtracting inverse times gradient is the Newton step.
                        // The SE is the square root of the inverse diagonal.
                        for (int k = 0; k < slopeCount - 1; k++)
                        {
                            oldValues[k + 1] = dblParaA[item][k + 1];
                            step = 0.0;
                            for (int l = 0; l < paraCount - 2; l++)
                            {
                                step += inverse[k, l] * reducedGradient[l];
                            }
                            dblParaA[item][k + 1] = dblParaA[item][k + 1] - step;
                            dblParaASE[item][k + 1] = Math.Sqrt(inverse[k, k]);
                        }
                        for (int k = 0; k < slopeCount; k++)
                        {
                            if (Math.Abs(oldValues[k] - dblParaA[item][k]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValues[k] - dblParaA[item][k]);
                            }
                        }
                        // Rows from interceptCount - 1 onward are intercepts; k - slopeCount + 2
                        // maps them back to indices 1 upward, so with 3 categories rows 2 and 3
                        // update intercepts 1 and 2.
                        for (int k = interceptCount - 1; k < paraCount - 2; k++)
                        {
                            oldValues[k - slopeCount + 2] = dblParaG[item][k - slopeCount + 2];
                            step = 0.0;
                            for (int l = 0; l < paraCount - 2; l++)
                            {
                                step += inverse[k, l] * reducedGradient[l];
                            }
                            dblParaG[item][k - slopeCount + 2] = dblParaG[item][k - slopeCount + 2] - step;
                            dblParaGSE[item][k - slopeCount + 2] = Math.Sqrt(inverse[k, k]);
                        }
                        for (int k = 0; k < interceptCount; k++)
                        {
                            if (Math.Abs(oldValues[k] - dblParaG[item][k]) > maxChange)
                            {
                                maxChange = Math.Abs(oldValues[k] - dblParaG[item][k]);
                            }
                        }
                    }
                }
                // Compares each slope and intercept with its value from the previous cycle to
                // raise kijun_All, and then stores the current values.
                for (int k = 0; k < dblParaA[item].Length; k++)
                {
                    if (Math.Abs(dblParaA[item][k] - OldParaA[item][k]) > kijun_All)
                    {
                        kijun_All = Math.Abs(dblParaA[item][k] - OldParaA[item][k]);
                        MaxPara = item + 1;
                    }
                    OldParaA[item][k] = dblParaA[item][k];
                }
                for (int k = 0; k < dblParaG[item].Length; k++)
                {
                    if (Math.Abs(dblParaG[item][k] - OldParaG[item][k]) > kijun_All)
                    {
                        kijun_All = Math.Abs(dblParaG[item][k] - OldParaG[item][k]);
                        MaxPara = item + 1;
                    }
                    OldParaG[item][k] = dblParaG[item][k];
                }
            }
            if (booCheckPreDist)
            {
                UpdatePreDistP();
            }
            DoEvents();
            WriteMStepStatus();
            DoEvents();
            StatusBox.ScrollToEnd();
            DoEvents();
        }

        /// <summary>
        /// Nominal-model probability: the exponential of category c's linear term over the sum
        /// across categories. With slopes (0, 1), intercepts (0, 0.5) and theta = 1, category 1
        /// gets 4.48 / (1 + 4.48) ≈ 0.818.
        /// </summary>
        public double dblP_jcNRM(double theta, int j, int c)
        {
            double denominator = 0.0;
            for (int k = 0; k < dblParaA[j].Length; k++)
            {
                denominator += Math.Exp(dblParaA[j][k] * theta + dblParaG[j][k]);
            }
            return Math.Exp(dblParaA[j][c] * theta + dblParaG[j][c]) / denominator;
        }

        /// <summary>
        /// Inverts the top-left n by n block of M. It does an LU decomposition without row
        /// exchanges on a copy, then solves for each identity column by forward and back
        /// substitution. A zero pivot during elimination gives infinite or NaN entries rather than
        /// an exception. For [[2, 1], [1, 3]] it returns [[0.6, -0.2], [-0.2, 0.4]].
        /// </summary>
        public double[,] revMat(double[,] M, int n)
        {
            double[,] lu = new double[n, n];
            double[,] inverse = new double[n, n];
            for (int row = 0; row < n; row++)
            {
                for (int col = 0; col < n; col++)
                {
                    lu[row, col] = M[row, col];
                }
            }
            // Elimination in place: the multipliers are stored below the diagonal, with an implied
            // unit diagonal, and the reduced upper triangle stays on and above it.
            for (int k = 0; k < n; k++)
            {
                for (int row = k + 1; row < n; row++)
                {
                    lu[row, k] = lu[row, k] / lu[k, k];
                    for (int col = k + 1; col < n; col++)
                    {
                        lu[row, col] = lu[row, col] - lu[k, col] * lu[row, k];
                    }
                }
            }
            for (int col = 0; col < n; col++)
            {
                for (int row = 0; row < n; row++)
                {
                    if (row == col)
                    {
                        inverse[row, col] = 1.0;
                    }
                    else
                    {
                        inverse[row, col] = 0.0;
                    }
                }
                // Forward substitution with the unit-lower multipliers, then back substitution
                // dividing by each upper diagonal, gives one column of the inverse.
                for (int k = 0; k < n; k++)
                {
                    for (int row = k + 1; row < n; row++)
                    {
                        inverse[row, col] = inverse[row, col] - inverse[k, col] * lu[row, k];
                    }
                }
                for (int row = n - 1; row >= 0; row--)
                {
                    for (int k = row + 1; k < n; k++)
                    {
                        inverse[row, col] = inverse[row, col] - lu[row, k] * inverse[k, col];
                    }
                    inverse[row, col] = inverse[row, col] / lu[row, row];
                }
            }
            return inverse;
        }

        /// <summary>
        /// Turns a proportion into a signed normal deviate from a polynomial in w = -ln(4p(1 - p)),
        /// where p is the distance from the nearer tail. The sign follows the side of 0.5 the input
        /// lies on, and exactly 0.5 returns 0. SetItemPara applies it to cumulative category
        /// shares.
        /// </summary>
        public double qnorm(double qn)
        {
            double[] coefficients = new double[]
            {
                1.570796288, 0.03706987906, -0.0008364353589, -0.0002250947176, 6.841218299e-06,
                5.824238515e-06, -1.04527497e-06, 8.360937017e-08, -3.231081277e-09, 3.657763036e-11,
                6.936233982e-13
            };
            if (qn == 0.5)
            {
                return 0.0;
            }
            double p = qn;
            if (qn > 0.5)
            {
                p = 1.0 - p;
            }
            double w = -1.0 * Math.Log(4.0 * p * (1.0 - p));
            p = coefficients[0];
            for (int k = 1; k < 11; k++)
            {
                p += coefficients[k] * Math.Pow(w, Convert.ToDouble(k));
            }
            if (qn > 0.5)
            {
                return Math.Sqrt(p * w);
            }
            return -1.0 * Math.Sqrt(p * w);
        }

        /// <summary>
        /// Standard normal density, 1/√(2π)·exp(-z²/2); h(0) is about 0.399.
        /// </summary>
        public double h(double z)
        {
            return 1.0 / Math.Sqrt(2.0 * Math.PI) * Math.Exp(-0.5 * z * z);
        }

        /// <summary>
        /// Returns enough spaces to bring an ID to 12 bytes in the given encoding, which
        /// right-aligns the IDs in the output column. Item001 is 7 bytes and gets 5 spaces; an ID
        /// of 12 bytes or more gets none.
        /// </summary>
        private static string PadItemID(Encoding encoding, string itemID)
        {
            string padding = "";
            for (int k = encoding.GetByteCount(itemID); k < 12; k++)
            {
                padding += " ";
            }
            return padding;
        }

        /// <summary>
        /// Writes the first count values, each as a comma followed by a 10-wide field with 5
        /// decimals: 1.5 becomes ",   1.50000".
        /// </summary>
        private static string FormatValues(double[] values, int count)
        {
            string text = "";
            for (int k = 0; k < count; k++)
            {
                text += string.Format(",{0,10:f5}", values[k]);
            }
            return text;
        }

        /// <summary>
        /// Writes count zero fields in the same 10-wide layout, so that unused items keep the
        /// column alignment.
        /// </summary>
        private static string FormatZeros(int count)
        {
            string text = "";
            for (int k = 0; k < count; k++)
            {
                text += string.Format(",{0,10:f5}", 0);
            }
            return text;
        }

        /// <summary>
        /// For each k it sums values[l]·((k == l) - 1/m) over l from 1, where m is the array
        /// length. When values[0] is 0 this is each value minus the mean: (0, 1, 2) gives (-1, 0,
        /// 1).
        /// </summary>
        private static double[] ContrastCoefficients(double[] values, int rowCount)
        {
            double[] contrast = new double[values.Length];
            for (int k = 0; k < rowCount; k++)
            {
                for (int l = 1; l < values.Length; l++)
                {
                    if (k == l)
                    {
                        contrast[k] += values[l] * (1.0 - 1.0 / Convert.ToDouble(values.Length));
                    }
                    else
                    {
                        contrast[k] += values[l] * -1.0 * (1.0 / Convert.ToDouble(values.Length));
                    }
                }
            }
            return contrast;
        }

        /// <summary>
        /// Finishes the estimation and writes two files. When no item is fixed, it first
        /// standardizes theta to the baseline group's distribution and rescales all parameters to
        /// match. It then scores each examinee (non-NRM), computes item fit and divides slopes by
        /// 1.702 when booD1702 is set. Finally it writes the full result file and a compact
        /// parameter file next to the data. Any exception shows one failure message.
        /// </summary>
        public void OutPut_File()
        {
            try
            {
                // NRM first opens a further window modally, and the rest of the output runs after
                // it closes.
                if (strModel == "NRM")
                {
                    Para3 resultWindow = new Para3 { Owner = this, intLang = intLang, D = D };
                    resultWindow.setParent(this);
                    resultWindow.Topmost = true;
                    resultWindow.Left = Left;
                    resultWindow.Top = Top;
                    Visibility = Visibility.Hidden;
                    resultWindow.ShowDialog();
                }
                double mean = 0.0;
                double sd = 0.0;
                // mean and sd are the weighted mean and spread of the baseline group's nodes under
                // its estimated weights.
                if (!booFixAll)
                {
                    for (int q = 0; q < intQuadNum; q++)
                    {
                        mean += dblPreDist[intBaseLineGroup, q] * dblPreDistP[intBaseLineGroup, q];
                    }
                    for (int q = 0; q < intQuadNum; q++)
                    {
                        sd += (dblPreDist[intBaseLineGroup, q] - mean) * (dblPreDist[intBaseLineGroup, q] - mean) * dblPreDistP[intBaseLineGroup, q];
                    }
                    sd = Math.Sqrt(sd);
                    for (int group = 0; group < intGroupNum; group++)
                    {
                        for (int q = 0; q < intQuadNum; q++)
                        {
                            // All groups' nodes are shifted and scaled with the baseline's mean
                            // and sd: with mean 0.2 and sd 1.25, node 1.45 becomes 1.0.
                            dblPreDist[group, q] = (dblPreDist[group, q] - mean) / sd;
                        }
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            for (int k = 0; k < dblParaG[item].Length; k++)
                            {
                                if (strModel == "NRM")
                                {
                                    // Because old theta equals new theta × sd + mean, multiplying
                                    // the slope by sd and adding slope × mean to the intercept
                                    // leaves a·theta + g, and so every probability, unchanged.
                                    dblParaG[item][k] = dblParaG[item][k] + dblParaA[item][k] * mean;
                                    dblParaGSE[item][k] = dblParaGSE[item][k] / sd;
                                }
                                else
                                {
                                    dblParaG[item][k] = dblParaG[item][k] + dblParaA[item][0] * mean;
                                    // Locations move on the theta scale itself, so they take the
                                    // same standardization as the nodes, (b - mean) / sd.
                                    dblParaB[item][k] = (dblParaB[item][k] - mean) / sd;
                                    dblParaGSE[item][k] = dblParaGSE[item][k] / sd;
                                    dblParaBSE[item][k] = dblParaBSE[item][k] / sd;
                                }
                            }
                            for (int k = 0; k < dblParaA[item].Length; k++)
                            {
                                dblParaA[item][k] = dblParaA[item][k] * sd;
                                dblParaASE[item][k] = dblParaASE[item][k] * sd;
                            }
                        }
                    }
                }
                double[] theta = new double[intSubNum];
                int[] maxScore = new int[intSubNum];
                double[] infit = new double[intAllItemNum];
                double[] stdInfit = new double[intAllItemNum];
                double[] outfit = new double[intAllItemNum];
                double[] stdOutfit = new double[intAllItemNum];
                double[] varianceSum = new double[intAllItemNum];
                double[] kurtosisSum = new double[intAllItemNum];
                double[] kurtosisRoot = new double[intAllItemNum];
                // Scores each examinee on the final scale. maxScore only detects examinees with no
                // usable answered item, who get NaN and are skipped.
                if (strModel != "NRM")
                {
                    for (int subject = 0; subject < intSubNum; subject++)
                    {
                        double estimate = 0.0;
                        double lowerBound = -10.0;
                        double upperBound = 10.0;
                        maxScore[subject] = 0;
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (intData[subject, item] != 999 && dblParaA[item][0] != 0.0 && intUseItem[item] != 0)
                            {
                                if (Combo01Box.Text == "1")
                                {
                                    maxScore[subject] += dblParaB[item].Length + 1;
                                }
                                else
                                {
                                    maxScore[subject] += dblParaB[item].Length;
                                }
                            }
                        }
                        if (maxScore[subject] == 0)
                        {
                            theta[subject] = double.NaN;
                            continue;
                        }
                        // Bisection on the score function between -10 and 10 until the bracket is
                        // no wider than 0.001, which takes 15 halvings (20 / 2^15 ≈ 0.0006). The
                        // last midpoint is kept as the estimate.
                        while (lowerBound + 0.001 < upperBound)
                        {
                            estimate = (lowerBound + upperBound) / 2.0;
                            double score = 0.0;
                            for (int item = 0; item < intAllItemNum; item++)
                            {
                                if (intData[subject, item] != 999 && dblParaA[item][0] != 0.0 && intUseItem[item] != 0)
                                {
                                    score += dblFunctionLnP_jc(estimate, item, intData[subject, item]);
                                }
                            }
                            // Subtracting theta/100, the derivative of -theta²/200, pulls the
                            // estimate toward 0, so an all-right or all-wrong pattern still has a
                            // root inside the bracket.
                            score -= estimate / 100.0;
                            if (score > 0.0)
                            {
                                lowerBound = estimate;
                            }
                            else if (score < 0.0)
                            {
                                upperBound = estimate;
                            }
                        }
                        theta[subject] = estimate;
                    }
                    // Fit uses each examinee's estimate: the expected score, variance and fourth
                    // central moment over the item's categories.
                    for (int subject = 0; subject < intSubNum; subject++)
                    {
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            if (intData[subject, item] != 999 && dblParaA[item][0] != 0.0 && intUseItem[item] != 0)
                            {
                                double expected = 0.0;
                                double variance = 0.0;
                                double fourthMoment = 0.0;
                                for (int category = 0; category < dblParaG[item].Length + 1; category++)
                                {
                                    expected += dblP_jc(theta[subject], item, category) * category;
                                }
                                for (int category = 0; category < dblParaG[item].Length + 1; category++)
                                {
                                    double deviation = Convert.ToDouble(category) - expected;
                                    double p = dblP_jc(theta[subject], item, category);
                                    variance += deviation * deviation * p;
                                    fourthMoment += deviation * deviation * deviation * deviation * p;
                                }
                                // The squared standardized residual goes straight into outfit and,
                                // weighted by the variance, into infit.
                                double squaredResidual = Math.Pow((intData[subject, item] - expected) / Math.Sqrt(variance), 2.0);
                                outfit[item] += squaredResidual;
                                varianceSum[item] += variance;
                                infit[item] += squaredResidual * variance;
                                kurtosisSum[item] += fourthMoment - variance * variance;
                            }
                        }
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (dblParaA[item][0] != 0.0 && intUseItem[item] != 0)
                        {
                            // Outfit is the mean squared residual and infit is the
                            // variance-weighted mean. Both are then standardized; for example, an
                            // outfit of 1 gives ln 1 + 1 - 1 = 0 and so a standardized value of 0.
                            outfit[item] = outfit[item] / Convert.ToDouble(ItemResNum[item]);
                            stdOutfit[item] = (Math.Log(outfit[item]) + outfit[item] - 1.0) * Math.Sqrt((Convert.ToDouble(ItemResNum[item]) - 1.0) / 8.0);
                            infit[item] = infit[item] / varianceSum[item];
                            kurtosisSum[item] = kurtosisSum[item] / (varianceSum[item] * varianceSum[item]);
                            kurtosisRoot[item] = Math.Sqrt(kurtosisSum[item]);
                            stdInfit[item] = 3.0 / kurtosisRoot[item] * (Math.Pow(infit[item], 1.0 / 3.0) - 1.0) + kurtosisRoot[item] / 3.0;
                        }
                    }
                }
                DoEvents();
                // The division happens after scoring and fit, so those used the undivided slopes
                // and only the written values change.
                if (booD1702)
                {
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0)
                        {
                            for (int k = 0; k < dblParaA[item].Length; k++)
                            {
                                dblParaA[item][k] = dblParaA[item][k] / 1.702;
                                dblParaASE[item][k] = dblParaASE[item][k] / 1.702;
                            }
                        }
                    }
                }
                DoEvents();
                if (intLang == 0)
                {
                    StatusBox.Text += "END !\r\n";
                }
                else
                {
                    StatusBox.Text += "推定終了!\r\n";
                }
                StatusBox.Text += "\r\n";
                StatusBox.ScrollToEnd();
                // The logistic and graded families share layout and column headers, so these flags
                // choose the row format below.
                bool isLogistic = strModel == "1PL" || strModel == "2PL" || strModel == "3PL";
                bool isGraded = strModel == "GRM" || strModel == "GRMA";
                // Result file at the path in OutBox, overwritten each run, in Shift-JIS.
                using (StreamWriter writer = new StreamWriter(OutBox.Text, false, Encoding.GetEncoding("Shift-JIS")))
                {
                    Encoding sjis = Encoding.GetEncoding("Shift_JIS");
                    string line = "";
                    if (!booD1702)
                    {
                        writer.Write("Scale Const. D = 1.0\r\n");
                    }
                    else
                    {
                        writer.Write("Scale Const. D = 1.702\r\n");
                    }
                    // The widest location count among usable items sets how many location columns
                    // the headers list.
                    int maxLocationCount = 0;
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        if (intUseItem[item] != 0 && maxLocationCount < dblParaG[item].Length)
                        {
                            maxLocationCount = dblParaG[item].Length;
                        }
                    }
                    writer.Write("[Item Parameters] \r\n");
                    if (isLogistic)
                    {
                        line = "      itemID,  model,     slope,  location, asymptote";
                    }
                    else if (isGraded)
                    {
                        line = "      itemID,  model,     slope";
                        for (int k = 0; k < maxLocationCount; k++)
                        {
                            line += ", location" + (k + 1).ToString();
                        }
                    }
                    else if (strModel == "NRM")
                    {
                        line = "      itemID,   model";
                        for (int k = 0; k < maxLocationCount; k++)
                        {
                            line += ",        c" + (k + 1).ToString();
                        }
                    }
                    writer.Write(line + "\r\n");
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        line = "";
                        string pad = PadItemID(sjis, strItemID[item]);
                        if (isLogistic)
                        {
                            if (intUseItem[item] == 0)
                            {
                                // Unused items still get a row of zeros, so the file keeps one row
                                // per item.
                                line = pad + string.Format(strItemID[item] + ",    " + strModel + ",{0,10:f5},{1,10:f5},{2,10:f5}", 0, 0, 0);
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item] + ",    " + strModel + ",{0,10:f5},{1,10:f5},{2,10:f5}", dblParaA[item][0], dblParaB[item][0], dblParaC[item]);
                            }
                            writer.Write(line + "\r\n");
                        }
                        else if (isGraded)
                        {
                            // GRM is one character shorter than GRMA, so it gets one more space
                            // and both model columns end at the same place.
                            string separator = strModel == "GRM" ? ",    " : ",   ";
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item] + separator + strModel + ",{0,10:f5}", 0);
                                line += FormatZeros(dblParaG[item].Length);
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item] + separator + strModel + ",{0,10:f5}", dblParaA[item][0]);
                                line += FormatValues(dblParaB[item], dblParaG[item].Length);
                            }
                            writer.Write(line + "\r\n");
                        }
                        else if (strModel == "NRM")
                        {
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A" + FormatZeros(dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C" + FormatZeros(dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A";
                                // The first NRM section writes the values from
                                // ContrastCoefficients. The section that follows writes the stored
                                // slopes and intercepts as they are.
                                line += FormatValues(ContrastCoefficients(dblParaA[item], dblParaA[item].Length), dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C";
                                line += FormatValues(ContrastCoefficients(dblParaG[item], dblParaA[item].Length), dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                        }
                    }
                    if (strModel == "NRM")
                    {
                        writer.Write("\r\n\r\n");
                        writer.Write("[Contrast Coefficients]\r\n");
                        line = "      itemID,   model";
                        for (int k = 0; k < maxLocationCount; k++)
                        {
                            line += ",        c" + (k + 1).ToString();
                        }
                        writer.Write(line + "\r\n");
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            string pad = PadItemID(sjis, strItemID[item]);
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A" + FormatZeros(dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C" + FormatZeros(dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A" + FormatValues(dblParaA[item], dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C" + FormatValues(dblParaG[item], dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                        }
                    }
                    // The SE section reuses the item layout; unused logistic and graded items show
                    // NONE instead of numbers.
                    if (isLogistic)
                    {
                        writer.Write("\r\n\r\n[Standard Error]\r\n");
                        line = "      itemID,   model,     slope,  location, asymptote";
                    }
                    else if (isGraded)
                    {
                        writer.Write("\r\n\r\n[Standard Error]\r\n");
                        line = "      itemID,   model,     slope";
                        for (int k = 0; k < maxLocationCount; k++)
                        {
                            line += ", location" + (k + 1).ToString();
                        }
                    }
                    else if (strModel == "NRM")
                    {
                        writer.Write("\r\n\r\n[Standard Error of Contrast Coefficients]\r\n");
                        line = "      itemID,   model";
                        for (int k = 0; k < maxLocationCount; k++)
                        {
                            line += ",        c" + (k + 1).ToString();
                        }
                    }
                    writer.Write(line + "\r\n");
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        line = "";
                        string pad = PadItemID(sjis, strItemID[item]);
                        if (isLogistic)
                        {
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item] + ",     " + strModel + ",      NONE");
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item] + ",     " + strModel + ",{0,10:f5},{1,10:f5},{2,10:f5}", dblParaASE[item][0], dblParaBSE[item][0], dblParaCSE[item]);
                            }
                            writer.Write(line + "\r\n");
                        }
                        else if (isGraded)
                        {
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item] + ",     " + strModel + ",      NONE");
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item] + ",     " + strModel + ",{0,10:f5}", dblParaASE[item][0]);
                                line += FormatValues(dblParaBSE[item], dblParaG[item].Length);
                            }
                            writer.Write(line + "\r\n");
                        }
                        else if (strModel == "NRM")
                        {
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A" + FormatZeros(dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C" + FormatZeros(dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item]) + ",   NRM A" + FormatValues(dblParaASE[item], dblParaA[item].Length);
                                writer.Write(line + "\r\n");
                                line = pad + string.Format(strItemID[item]) + ",   NRM C" + FormatValues(dblParaGSE[item], dblParaG[item].Length);
                                writer.Write(line + "\r\n");
                            }
                        }
                    }
                    // Fit is computed only for the non-NRM models, so only they get this section.
                    if (strModel != "NRM")
                    {
                        if (intLang == 0)
                        {
                            writer.Write("\r\n\r\n[Item Fit Index]\r\n");
                        }
                        else
                        {
                            writer.Write("\r\n\r\n 【項目適合度】 \r\n");
                        }
                        writer.Write("      itemID,    OutFit, StdOutFit,     InFit,  StdInFit\r\n");
                        for (int item = 0; item < intAllItemNum; item++)
                        {
                            string pad = PadItemID(sjis, strItemID[item]);
                            if (intUseItem[item] == 0)
                            {
                                line = pad + string.Format(strItemID[item] + ",{0,10:f5},{1,10:f5},{2,10:f5},{3,10:f5}", 0, 0, 0, 0);
                            }
                            else
                            {
                                line = pad + string.Format(strItemID[item] + ",{0,10:f5},{1,10:f5},{2,10:f5},{3,10:f5}", outfit[item], stdOutfit[item], infit[item], stdInfit[item]);
                            }
                            writer.Write(line + "\r\n");
                        }
                    }
                    if (intLang == 0)
                    {
                        writer.Write("\r\n\r\n[Estimated Population Distribution]\r\n");
                    }
                    else
                    {
                        writer.Write("\n \n 【推定母集団分布】 \n");
                    }
                    // Writes each group's nodes and weights, followed by their weighted mean and
                    // SD on the final scale.
                    for (int group = 0; group < intGroupNum; group++)
                    {
                        if (intLang == 0)
                        {
                            writer.Write("\r\n Group " + Convert.ToString(group + 1) + "\r\n");
                            writer.Write("     theta,       prob.\r\n");
                        }
                        else
                        {
                            writer.Write("\r\n Group " + Convert.ToString(group + 1) + "\r\n");
                            writer.Write("      θ値,      確率 \n");
                        }
                        for (int q = 0; q < intQuadNum; q++)
                        {
                            writer.Write(string.Format("{0,10:f5},{1,10:f10}", dblPreDist[group, q], dblPreDistP[group, q]) + "\r\n");
                        }
                        double groupMean = 0.0;
                        double groupSD = 0.0;
                        for (int q = 0; q < intQuadNum; q++)
                        {
                            groupMean += dblPreDist[group, q] * dblPreDistP[group, q];
                        }
                        for (int q = 0; q < intQuadNum; q++)
                        {
                            groupSD += (dblPreDist[group, q] - groupMean) * (dblPreDist[group, q] - groupMean) * dblPreDistP[group, q];
                        }
                        groupSD = Math.Sqrt(groupSD);
                        writer.Write("\r\n Group " + Convert.ToString(group + 1) + " Mean = " + string.Format("{0,10:f5}", groupMean));
                        writer.Write("\r\n Group " + Convert.ToString(group + 1) + "   SD = " + string.Format("{0,10:f5}", groupSD) + "\r\n");
                        writer.Write("\r\n");
                    }
                    writer.Write("\r\n");
                    writer.Write("[Observed Counts]\r\n");
                    // Lists counts only for items flagged in PrintItemRes, with a caution line, or
                    // still in use. Other items are left out.
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        line = "\r\n";
                        if (PrintItemRes[item] == 1)
                        {
                            line += string.Format(strItemID[item]) + "\r\n";
                            writer.Write(line);
                            int categoryCount = strModel == "NRM" ? dblParaG[item].Length : dblParaG[item].Length + 1;
                            line = "  Category";
                            for (int category = 0; category < categoryCount; category++)
                            {
                                line += ",      c" + (category + 1).ToString();
                            }
                            line += ",    Omit";
                            writer.Write(line);
                            line = "";
                            for (int group = 0; group < intGroupNum; group++)
                            {
                                line += "\r\n";
                                line += "   Group" + string.Format("{0,2:D2}", group + 1);
                                for (int category = 0; category < categoryCount; category++)
                                {
                                    // A group that never reached a category has a shorter count
                                    // array, so those columns are written as 0.
                                    line += string.Format(",{0,8:f0}", category < intRawFreqgjc[group][item].Length ? intRawFreqgjc[group][item][category] : 0);
                                }
                                line += string.Format(",{0,8:f0}", intRawOmitFreq[group][item]);
                            }
                            writer.Write(line + "\r\n");
                            writer.Write("***\r\nCaution! : 0 cell was detected. This item is No use.\r\n***\r\n");
                        }
                        else if (intUseItem[item] != 0)
                        {
                            line += string.Format(strItemID[item]) + "\r\n";
                            writer.Write(line);
                            int categoryCount = strModel == "NRM" ? dblParaG[item].Length : dblParaG[item].Length + 1;
                            line = "  Category";
                            for (int category = 0; category < categoryCount; category++)
                            {
                                line += ",      c" + (category + 1).ToString();
                            }
                            line += ",    Omit";
                            writer.Write(line);
                            line = "";
                            for (int group = 0; group < intGroupNum; group++)
                            {
                                line += "\r\n";
                                line += "   Group" + string.Format("{0,2:D2}", group + 1);
                                for (int category = 0; category < categoryCount; category++)
                                {
                                    if (category > intRawFreqgjc[group][item].Length - 1)
                                    {
                                        line += string.Format(",{0,8:f0}", 0);
                                    }
                                    else
                                    {
                                        line += string.Format(",{0,8:f0}", intRawFreqgjc[group][item][category]);
                                    }
                                }
                                line += string.Format(",{0,8:f0}", intRawOmitFreq[group][item]);
                            }
                            writer.Write(line + "\r\n");
                        }
                    }
                    // The log built during estimation is appended after all the sections.
                    writer.Write(strLog);
                }
                // The compact file sits next to the data file: scores.txt gives scoresPara.csv.
                string dataFile = DataFileBox.Text;
                int dotIndex = dataFile.LastIndexOf(".");
                string basePath = dataFile;
                if (dotIndex >= 0)
                {
                    basePath = dataFile.Remove(dotIndex, dataFile.Length - dotIndex);
                }
                using (StreamWriter writer = new StreamWriter(basePath + "Para.csv", false, Encoding.GetEncoding("Shift-JIS")))
                {
                    Encoding sjis = Encoding.GetEncoding("Shift_JIS");
                    if (!booD1702)
                    {
                        writer.Write("D = 1.0\r\n");
                    }
                    else
                    {
                        writer.Write("D = 1.702\r\n");
                    }
                    for (int item = 0; item < intAllItemNum; item++)
                    {
                        // One row per item: the padded ID and model, then the slopes, locations
                        // (NRM: the ContrastCoefficients output) and, for the logistic models, the
                        // asymptote.
                        string row = PadItemID(sjis, strItemID[item]) + string.Format(strItemID[item] + ",   " + strModel);
                        if (intUseItem[item] == 0)
                        {
                            row += FormatZeros(dblParaA[item].Length);
                            row += FormatZeros(dblParaG[item].Length);
                            if (isLogistic)
                            {
                                row += FormatZeros(1);
                            }
                        }
                        else
                        {
                            if (strModel == "NRM")
                            {
                                row += FormatValues(ContrastCoefficients(dblParaA[item], dblParaA[item].Length), dblParaA[item].Length);
                                row += FormatValues(ContrastCoefficients(dblParaG[item], dblParaA[item].Length), dblParaG[item].Length);
                            }
                            else
                            {
                                row += string.Format(",{0,10:f5}", dblParaA[item][0]);
                                row += FormatValues(dblParaB[item], dblParaG[item].Length);
                            }
                            if (isLogistic)
                            {
                                row += string.Format(",{0,10:f5}", dblParaC[item]);
                            }
                        }
                        writer.Write(row + "\r\n");
                    }
                }
                // Resets the scale constant to 1.0 once both files are written.
                D = 1.0;
            }
            catch
            {
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Fait to write output !");
                }
                else
                {
                    MessageBox.Show(this, "ファイル出力\u3000失敗！");
                }
            }
        }
    }
}
