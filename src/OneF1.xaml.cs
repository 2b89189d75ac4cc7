/*
 * Reads a fixed-column item-response file and marks as unused any item that has an empty response
 * category. For the remaining items it computes basic statistics, pairwise polychoric correlations
 * and the eigenvalues of that correlation matrix, then writes them to a comma-separated text file.
 * Work happens in two button steps. ReadDataButton_Click runs ReadData, builds frequency tables
 * with CalcFreq and shows an OneF2 dialog. StartButton_Click then runs calc (Basic_Stat, Tet_Corr,
 * Eigen, then an OneF3 window) followed by OutPut_File. All stages share the public array fields,
 * and the long loops run on the UI thread, calling DoEvents so the status box keeps repainting.
 */
namespace EasyEstimation
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.IO;

    /// <summary>
    /// OneF1.xaml の相互作用ロジック
    /// </summary>
    public partial class OneF1 : Window
    {
        /// <summary>
        /// Parent window reference, assigned only through setParent.
        /// </summary>
        private MainWindow f1;

        /// <summary>
        /// 0 selects English labels and messages and any other value Japanese; set by the menu
        /// handlers or by whoever creates the window before it loads.
        /// </summary>
        public int intLang;

        /// <summary>
        /// Number of response columns, taken from the first line of the file.
        /// </summary>
        public int intAllItemNum; // 項目数
        /// <summary>
        /// Sum of intUseItem, recomputed after the OneF2 dialog closes.
        /// </summary>
        public int intUseItemNum; // 項目数
        /// <summary>
        /// 1 when the item takes part in the analysis, 0 when some category between 0 and its
        /// highest code has no responses.
        /// </summary>
        public int[] intUseItem;// 欠データによる回答肢を持っていない項目
        public int intSubNum; // 被験者数
        /// <summary>
        /// Response codes indexed [examinee, item], starting at 0, with 999 marking a missing
        /// answer; every computation skips 999 cells.
        /// </summary>
        public int[,] intData; // 反応データ
        /// <summary>
        /// One more than the highest code seen for the item, i.e. the number of categories counted
        /// from 0; sizes the contingency tables in Tet_Corr.
        /// </summary>
        public int[] intItemCate; // 項目の反応カテゴリー数
        /// <summary>
        /// Mean response code per used item over the examinees who answered it, on the 0-based
        /// scale.
        /// </summary>
        public double[] dblCP; // 項目の反応肢平均
        public double[] dblItemSD; // 項目の反応肢標準偏差
        public double[] dblPB; // 項目の点双列相関係数
        /// <summary>
        /// Per-examinee sum of used-item codes, skipping missing answers.
        /// </summary>
        public int[] TestScore; // テスト得点
        public double TestScoreP; // テスト得点の平均
        public double TestScoreSD; // テスト得点のSD
        private double alpha; // α係数
        /// <summary>
        /// Polychoric correlation for each pair of used items: 1 on the diagonal and 9999 where no
        /// examinee answered both items; cells of unused items stay 0.
        /// </summary>
        public double[,] TetCorr; // ポリコリック相関係数
        /// <summary>
        /// The diagonal holds the number answering each item (Basic_Stat) and the off-diagonal
        /// cells the number answering both items of a pair (Tet_Corr).
        /// </summary>
        public int[,] NNN; // 項目対の両方に回答した人数
        public double[,] VE; // 相関係数行列の固有ベクトル
        /// <summary>
        /// Sorted ascending by Eigen, so the largest eigenvalue is the last element.
        /// </summary>
        public double[] EigenValue; // 相関係数行列固有値格納用
        public String[] strItemID; // 項目ID
        public DateTime nowTime; // 日時
        /// <summary>
        /// Category counts indexed [0][item][category]; only first index 0 is created in this
        /// window.
        /// </summary>
        public int[][][] intRawFreqgjc; // 度数分布
        public int[][] intRawOmitFreq; // 欠測の個数
        /// <summary>
        /// Text before the response columns of each line, one entry per examinee.
        /// </summary>
        public String[] extData; // 反応データより前の列（IDなど）
        /// <summary>
        /// True only after a read completes; calc clears it on any exception.
        /// </summary>
        public bool CalcOK; // OKだった？
        /// <summary>
        /// Single character that marks a missing answer in the data columns.
        /// </summary>
        public string omitChar = ""; //欠測
        /// <summary>
        /// Cleared by Tet_Corr when any pair has no joint responses; Eigen then skips the
        /// decomposition and OutPut_File writes a notice instead of eigenvalues.
        /// </summary>
        public bool CheckEigen = true;// 固有値計算失敗したか? 
        /// <summary>
        /// 1 when the data's lowest code is 1 (codes are shifted down on reading), 0 otherwise; set
        /// from Combo01Box in ReadDataButton_Click.
        /// </summary>
        public int intCheck01Start = 1;
        #region
        public OneF1()
        {
            InitializeComponent();
        }
        #endregion
        #region setParent(MainWindow parent)
        public void setParent(MainWindow parent)
        {
            f1 = parent;
        }
        #endregion

        #region DoEvents
        /// <summary>
        /// フリーズする場合にこれを処理の最初に書く
        /// </summary>
        public void DoEvents()
        {
            // Runs a nested message loop until a Background-priority callback ends it. Pending
            // layout, render and input work queued at higher priority is therefore processed
            // first, which lets status text appear while long calculations run on the UI thread.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Background,
               new System.Windows.Threading.DispatcherOperationCallback(ExitFrames), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
        #endregion

        #region ExitFrames
        /// <summary>
        /// ExitFrames
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
        #endregion

        #region 戻り処理
        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the owning window again before closing this one, so returning needs Owner to
            // have been set by whoever opened this window.
            this.Owner.Show();
            this.Close();
        }
        #endregion

        #region 言語切り替え
        /// <summary>
        /// Only the label texts and the opposite menu check mark change here; status and result
        /// messages read intLang directly when they are produced.
        /// </summary>
        private void Change_Lang()
        {
            if (intLang == 0) // English
            {
                textBlock1.Text = "Data File";
                textBlock2.Text = "ID column";
                textBlock3.Text = "Number of Characters for ID";
                textBlock4.Text = "Response Data column";
                textBlock5.Text = "Character of Omit";
                textBlock6.Text = "Output File";
                textBlock8.Text = "Minimum value in Data";
                checkOutCorrBox.Content = "Output Polychoric correlation matrix";
                DataOKLabel.Content = "DATA FORMAT OK !  Number of Items = ";
                MenuJapanese.IsChecked = false;
            }
            else // 日本語
            {
                textBlock1.Text = "データファイル";
                textBlock2.Text = "ID開始桁";
                textBlock3.Text = "IDの文字数";
                textBlock4.Text = "反応データ開始桁";
                textBlock5.Text = "欠測値文字列";
                textBlock6.Text = "出力ファイル";
                textBlock8.Text = "データの最小値";
                checkOutCorrBox.Content = "ポリコリック相関係数行列を出力";
                DataOKLabel.Content = "データ形式 OK !  項目数 = ";
                MenuEnglish.IsChecked = false;
            }
        }
        #endregion

        #region English
        private void MenuEnglish_Click(object sender, RoutedEventArgs e)
        {
            MenuEnglish.IsChecked = true;
            MenuJapanese.IsChecked = false;
            intLang = 0;
            Change_Lang();
        }
        #endregion
        #region Japanese
        private void MenuJapanese_Click(object sender, RoutedEventArgs e)
        {
            MenuEnglish.IsChecked = false;
            MenuJapanese.IsChecked = true;
            intLang = 1;
            Change_Lang();
        }
        #endregion

        #region Loaded
        /// <summary>
        /// Syncs the menu check marks with the intLang given by the creator, then sets defaults:
        /// correlation matrix output on, Start disabled until a file is read, and the file box text
        /// red until a file is dropped.
        /// </summary>
        private void OneFStart_Loaded(object sender, RoutedEventArgs e)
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
            StatusBox.Text =
        " ***********************************\r\n" +
        "                                    \r\n" +
        "     Check Uni dimensionality        \r\n" +
        "                                    \r\n" +
        "                                    \r\n" +
        " ***********************************\r\n";
            Combo01Box.SelectedIndex = 1;
            checkOutCorrBox.IsChecked = true;
            StartButton.IsEnabled = false;
            textBlock9.Text = "";
            DataFileBox.Foreground = new SolidColorBrush(Colors.Red);
        }
        #endregion

        #region IDColBoxExeption
        private void IDColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            int result = 0;
            // Any text that is not a whole number is wiped, so the box holds either empty text or
            // an integer. An empty data column box later makes ReadData's Convert calls throw, and
            // the read fails.
            if (int.TryParse(txt.Text, out result) == false || txt.Text == "")
            {
                txt.Text = "";
            }
        }
        #endregion
        #region IDNumBoxExeption
        private void IDNumBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            int result = 0;
            // Same rule as the ID column box: non-integer text is cleared.
            if (int.TryParse(txt.Text, out result) == false || txt.Text == "")
            {
                txt.Text = "";
            }
        }
        #endregion
        #region DataColBoxExeption
        private void DataColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            int result = 0;
            // Same rule: non-integer text is cleared, and ReadData reads this value as the 1-based
            // column where responses begin.
            if (int.TryParse(txt.Text, out result) == false || txt.Text == "")
            {
                txt.Text = "";
            }
        }
        #endregion

        #region Drag&Drop（ファイル指定)
        private void OneFStart_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Brings this window to the front while something is dragged over it.
            this.OneFStart.Activate();
        }
        #endregion
        #region DataFilePreviewDragOber
        private void DataFileBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            this.OneFStart.Activate();
            // ドロップされたデータがファイルかどうかを調べる
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // ドロップ効果をAllにする（Copyにすると、CursorがNoになる）
                e.Effects = DragDropEffects.All;
            }
            else
            {
                // ドロップ効果を無効要にする
                e.Effects = DragDropEffects.None;
            }

            // これ以降のイベント処理をなくす
            e.Handled = true;
        }
        private void DataFileBox_Drop(object sender, DragEventArgs e)
        {
            // ドロップされたものがファイルかどうかを調べる
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // ドロップされたファイル名すべてをstring配列で取得する
                var fileName = (string[])e.Data.GetData(DataFormats.FileDrop);

                // テキストボックスにファイル名を表示
                foreach (string f in fileName)
                {
                    // When several files are dropped, each name overwrites the previous one, so
                    // the last name wins.
                    DataFileBox.Text = f;
                }
                // ファイル名から出力ファイル名作成
                String FN = DataFileBox.Text;
                // The output name is the input name without its last extension plus "OneF.csv";
                // e.g. "data.txt" gives "dataOneF.csv", and a name with no dot keeps the whole
                // name.
                int LL = FN.LastIndexOf(".");
                if (LL < 0) LL = FN.Length;
                int kk = FN.Length - LL;
                String FN2 = FN.Remove(LL, kk);
                OutBox.Text = FN2 + "OneF.csv";
                // Black text marks that a file has been chosen.
                DataFileBox.Foreground = new SolidColorBrush(Colors.Black);

            }
        }
        #endregion

        #region データファイル読み込みボタン
        private void ReadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                textBlock9.Text = "";

                // Combo text "1" means the codes in the file start at 1.
                if (Combo01Box.Text == "1")
                {
                    intCheck01Start = 1;
                }
                else
                {
                    intCheck01Start = 0;
                }

                if (intLang == 0) StatusBox.Text = "[Read Data File]";
                else StatusBox.Text = "データファイル読み込み";
                DoEvents();
                // ReadData reports its own errors and sets CalcOK; this handler continues only
                // when CalcOK is true.
                ReadData();
                DoEvents();

                if (CalcOK)
                {
                    // 度数分布の計算
                    intRawFreqgjc = new int[1][][]; // 計算のみに使う配列
                    // Tables are allocated here because CalcFreq writes into them, and into
                    // intUseItem, for each item.
                    intRawOmitFreq = new int[1][];
                    intRawFreqgjc[0] = new int[intAllItemNum][];
                    intRawOmitFreq[0] = new int[intAllItemNum];
                    intUseItem = new int[intAllItemNum];
                    for (int j = 0; j < intAllItemNum; j++)
                    {
                        CalcFreq(j);
                    }

                    // テスト得点の信頼性確認のウインドウに移る
                    OneF2 f = new OneF2();
                    // The dialog is modal, so intUseItem is summed only after it closes, using
                    // whatever values the array holds at that point.
                    f.setParent(this);
                    f.intLang = intLang;
                    f.Topmost = true;
                    f.Left = Left;
                    f.Top = Top;
                    f.ShowDialog();

                    // 使用項目の項目数
                    intUseItemNum = 0;
                    for (int j = 0; j < intAllItemNum; j++)
                    {
                        intUseItemNum += intUseItem[j];
                    }

                    // 項目カテゴリ数
                    for (int j = 0; j < intAllItemNum; j++)
                    {
                        // Replaces the count from ReadData with the length of the frequency table.
                        // Both equal one more than the highest code, except that an item with only
                        // missing answers gets 1 here instead of 0.
                        intItemCate[j] = intRawFreqgjc[0][j].Length;
                    }

                    if (intLang == 0) DataOKLabel.Content = "DATA FORMAT OK !  Number of Items = " + intUseItemNum.ToString();
                    else DataOKLabel.Content = "データ形式　OK　使用項目数 " + intUseItemNum.ToString();
                    DataOKLabel.Foreground = new SolidColorBrush(Colors.Red);
                    DataOKLabel.IsEnabled = true;
                    // Start becomes available only after a successful read.
                    StartButton.IsEnabled = true;
                }
            }
            catch
            {
                // Catches failures from the frequency step or the dialog; ReadData catches its own
                // errors.
                if (intLang == 0) MessageBox.Show(this, "Fail to read Data File !\r\n");
                else MessageBox.Show(this, "データファイル読み込み失敗!\r\n");
                CalcOK = false;
                StartButton.IsEnabled = false;
            }
        }
        #endregion

        #region 読み込み
        /// <summary>
        /// Reads the file twice using Shift-JIS. The first pass counts lines as examinees and
        /// derives the item count from the first line's length; the second fills extData and
        /// intData. Each response is a single character parsed as hexadecimal, so codes 0 to F are
        /// accepted, and the omit character maps to 999. Any parse or index failure lands in the
        /// catch, which names the line and clears CalcOK.
        /// </summary>
        public void ReadData()
        {
            intSubNum = 0;
            // After each parsed line this holds the 1-based number of the next line, so the error
            // message names the failing line; it stays 0 if the first line fails.
            int intCheck = 0;
            try
            {
                string filename = this.DataFileBox.Text;

                StatusBox.Text += "\r\n";
                StatusBox.Text += "\r\n";
                StatusBox.Text += "Data file = " + filename;
                DoEvents();
                if (System.IO.File.Exists(filename) == true)
                {
                    string line;
                    using (System.IO.StreamReader sr =
                               new System.IO.StreamReader(filename, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        while (true)
                        {
                            line = sr.ReadLine();
                            if (line == null) break;

                            if (intSubNum == 0)
                            {
                                intAllItemNum = 0;
                                while (true)
                                {
                                    // Counts up until the item count equals the number of
                                    // characters from the data column to the end of the first
                                    // line; e.g. a 7-character line with data column 5 gives 3
                                    // items. Later lines must be at least that long.
                                    if (line.Length - Convert.ToInt32(DataColBox.Text) + 1 <= intAllItemNum)
                                    {
                                        break;
                                    }
                                    intAllItemNum = intAllItemNum + 1;
                                }
                            }
                            // Every line, including a blank one, counts as an examinee.
                            intSubNum = intSubNum + 1;
                        }
                    }


                    using (System.IO.StreamReader sr =
                        new System.IO.StreamReader(filename, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        // Arrays are sized from the first pass, so the file must not change
                        // between the two reads.
                        intData = new int[intSubNum, intAllItemNum];
                        strItemID = new String[intAllItemNum];
                        intItemCate = new int[intAllItemNum];
                        extData = new String[intSubNum];

                        // 項目ID
                        for (int i = 0; i < intAllItemNum; i++)
                        {
                            // Item IDs are generated rather than read from the file; e.g. index 0
                            // becomes "item001".
                            strItemID[i] = "item"+ string.Format("{0:000}", (i + 1));
                        }

                        // ID開始位置と桁数
                        bool chToInt = false;
                        // Runs at most once: it either succeeds or returns with CalcOK false.
                        while (chToInt == false)
                        {
                            try
                            {
                                Convert.ToInt32(IDNumBox.Text);
                                chToInt = true;
                            }
                            catch
                            {
                                if (intLang == 0) MessageBox.Show(this, "Fail to read ID column !");
                                else MessageBox.Show(this, "IDの桁数読み込み失敗!");
                                CalcOK = false;
                                return;
                            }
                        }

                        // 欠測値準備
                        omitChar = OmitBox.Text;
                        // An empty omit box falls back to "P", which lies outside the hexadecimal
                        // digits and so cannot clash with a valid code.
                        if (omitChar == "") omitChar = "P";

                        // 反応データの読み込み
                        int i1 = 0;
                        while (true)
                        {
                            line = sr.ReadLine();
                            if (line == null) break;

                            // その他データ入れ込み
                            extData[i1] = line.Substring(0, Convert.ToInt32(DataColBox.Text)-1);

                            //反応データの消出
                            line = line.Remove(0, Convert.ToInt32(DataColBox.Text) - 1);
                            // Columns before the 1-based data column were kept as text (data
                            // column 5 keeps the first 4 characters) and then removed, so
                            // character j of what remains is item j.
                            for (int j = 0; j < intAllItemNum; j++)
                            {
                                if (line.Substring(j, 1) == omitChar)
                                {
                                    intData[i1, j] = 999; // 欠測値を999におく
                                }
                                else
                                {
                                    if (Combo01Box.Text == "1")
                                    {
                                        // With a lowest value of 1, codes are shifted down so that
                                        // categories start at 0; e.g. "3" becomes 2.
                                        intData[i1, j] = Convert.ToInt32(line.Substring(j, 1),16) - 1;
                                    }
                                    else
                                    {
                                        intData[i1, j] = Convert.ToInt32(line.Substring(j, 1),16);
                                    }
                                    // Tracks the highest code plus one per item as its category
                                    // count.
                                    if (intData[i1, j] + 1 > intItemCate[j])
                                    {
                                        intItemCate[j] = intData[i1, j] + 1;
                                    }
                                }
                            }
                            i1 = i1 + 1;
                            intCheck = i1 + 1;
                            // Yields to the UI every 1000 lines and reports progress every 10000.
                            if (i1 % 1000 == 0) DoEvents();
                            if (i1 % 10000 == 0)
                            {
                                StatusBox.Text += "\r\n" + i1.ToString() + " completed !";
                                StatusBox.SelectionStart = StatusBox.Text.Length;
                                StatusBox.ScrollToEnd();
                            }

                        }
                    }

                    // 終了時メッセージ
                    if (intLang == 0)
                    {
                        StatusBox.Text += "\r\n";
                        StatusBox.Text += "\r\n" + "Number of items = " + intAllItemNum.ToString() + "."; ;
                        StatusBox.Text += "\r\n" + "Number of examinees = " + intSubNum.ToString() + " .";
                    }
                    else
                    {
                        StatusBox.Text += "\r\n";
                        StatusBox.Text += "\r\n" + "項目数　" + intAllItemNum.ToString();
                        StatusBox.Text += "\r\n" + "被験者数　" + intSubNum.ToString() + "　でした．";
                    }
                    StatusBox.ScrollToEnd();
                    // Set only after both passes complete.
                    CalcOK = true;
                }
                else
                {
                    // A nonexistent file is reported and leaves Start disabled.
                    if (intLang == 0) MessageBox.Show(this, "No Data File !");
                    else MessageBox.Show(this, "データファイルが見つかりません！");
                    CalcOK = false;
                    StartButton.IsEnabled = false;
                }
            }
            catch
            {
                if (intLang == 0) MessageBox.Show(this, "Fail to read Data File !" + "\r\n" + "Line " +intCheck.ToString());
                else MessageBox.Show(this, "データファイル読み込み失敗!" + "\r\n" + intCheck.ToString() + " 行目");
                CalcOK = false;
                StartButton.IsEnabled = false;
            }
        }
        #endregion

        #region START ボタン
        /// <summary>
        /// Runs only after a successful read. If calc clears CalcOK, nothing is written; otherwise
        /// results are written even when the eigenvalue step was skipped.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            if (CalcOK)
            {
                textBlock9.Text = "Calculating!";
                textBlock9.Foreground = new SolidColorBrush(Colors.Red);
                StartButton.IsEnabled = false;
                StatusBox.Text = "Start !";
                DoEvents();
                // calc may hide this window and open the OneF3 window without waiting for it, so
                // the output below is written while that window is open.
                calc();
                DoEvents();
                if (!CalcOK)
                {
                    textBlock9.Text = "";
                    return;
                }
                StatusBox.Text += "\r\n";
                StatusBox.Text += "\r\n[Write Result]";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                try
                {
                    // A write failure is reported, but the status still ends with END.
                    OutPut_File();
                }
                catch
                {
                    if (intLang == 0) MessageBox.Show(this, "Fail to write output !");
                    else MessageBox.Show(this, "ファイル出力　失敗！");
                }
                DoEvents();
                StatusBox.Text += "\r\n";
                StatusBox.Text += "\r\nEND !";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                textBlock9.Text = "Finished!";
                textBlock9.Foreground = new SolidColorBrush(Colors.Black);
                // Start stays disabled after a run; reading the file again re-enables it.
                StartButton.IsEnabled = false;
            }
        }
        #endregion

        #region 出力
        /// <summary>
        /// Writes up to three blocks to OutBox.Text, replacing any existing file. The first holds
        /// per-item mean and point-biserial, then the test mean, SD and alpha. The second lists
        /// eigenvalues largest first, or a notice when CheckEigen is false; the third, if its box
        /// is checked, is the polychoric matrix with dashes for unused items. Item IDs are
        /// right-aligned to 12 bytes by Shift_JIS byte count, so "item001" (7 bytes) gets 5 leading
        /// spaces.
        /// </summary>
        public void OutPut_File()
        {
            using (System.IO.StreamWriter sw =
                new System.IO.StreamWriter(OutBox.Text, false,
                System.Text.Encoding.GetEncoding("Shift-JIS")))

            {
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");
                String strLine = "";

                // 基本統計量
                if (intLang == 0)
                {
                    sw.Write("[Basic Statistics]\r\n");
                    sw.Write("\r\n");
                    sw.Write("      itemID,      Mean,     P.BIS\r\n");
                }
                else
                {
                    sw.Write("基礎統計量\r\n");
                    sw.Write("\r\n");
                    sw.Write("      itemID,    正答率,点双列相関\r\n");
                }
                for (int i = 0; i < intAllItemNum; i++)
                {
                    strLine = "";
                    // Unused items get "None" instead of statistics.
                    if (intUseItem[i] == 0)
                    {
                        if (enc.GetByteCount(strItemID[i]) < 12)
                        {
                            for (int j = 0; j < (12 - enc.GetByteCount(strItemID[i])); j++)
                            {
                                strLine = strLine + " ";
                            }
                        }
                        strLine = strLine + strItemID[i] + ",   None";
                        sw.Write(strLine + "\r\n");
                    }
                    else
                    {
                        if (enc.GetByteCount(strItemID[i]) < 12)
                        {
                            for (int j = 0; j < (12 - enc.GetByteCount(strItemID[i])); j++)
                            {
                                strLine = strLine + " ";
                            }
                        }

                        if (Combo01Box.Text == "1")
                        {
                            // Adds 1 back to the mean so it is reported on the file's 1-based
                            // scale.
                            strLine = strLine + strItemID[i] + String.Format(",{0,10:f5},{1,10:f5}", dblCP[i] + 1, dblPB[i]);
                            sw.Write(strLine + "\r\n");
                        }
                        else
                        {
                            strLine = strLine + strItemID[i] + String.Format(",{0,10:f5},{1,10:f5}", dblCP[i], dblPB[i]);
                            sw.Write(strLine + "\r\n");
                        }
                    }
                }
                sw.Write("\r\n");
                if (Combo01Box.Text == "1")
                {
                    // Adds one per used item to the test mean, offsetting the per-code shift made
                    // on reading.
                    if (intLang == 0)
                        sw.Write("Mean of Test" + String.Format(",{0,10:f5}", TestScoreP + Convert.ToDouble(intUseItemNum)) + "\r\n");
                    else
                        sw.Write("テスト得点の平均" + String.Format(",{0,10:f5}", TestScoreP + Convert.ToDouble(intUseItemNum)) + "\r\n");
                }
                else
                {
                    if (intLang == 0)
                        sw.Write("Mean of Test" + String.Format(",{0,10:f5}", TestScoreP) + "\r\n");
                    else
                        sw.Write("テスト得点の平均" + String.Format(",{0,10:f5}", TestScoreP) + "\r\n");
                }
                if (intLang == 0)
                {
                    sw.Write("SD of Test  " + String.Format(",{0,10:f5}", TestScoreSD) + "\r\n");
                    sw.Write("alpha       " + String.Format(",{0,10:f5}", alpha) + "\r\n");
                }
                else
                {
                    sw.Write("テスト得点のSD　" + String.Format(",{0,10:f5}", TestScoreSD) + "\r\n");
                    sw.Write("alpha       " + String.Format(",{0,10:f5}", alpha) + "\r\n");
                }
                sw.Write("\r\n");
                sw.Write("\r\n");
                // 固有値表示
                if (CheckEigen)
                {
                    if (intLang == 0)
                    {
                        sw.Write("[Eigen Value]\r\n");
                        sw.Write("\r\n");
                        sw.Write("   Number, EigenValue\r\n");
                    }
                    else
                    {
                        sw.Write("固有値\r\n");
                        sw.Write("\r\n");
                        sw.Write("因子番号,    固有値\r\n");
                    }
                    for (int i = 0; i < EigenValue.Length; i++)
                    {
                        // EigenValue is ascending, so index Length-1-i writes the largest first;
                        // Eigen00001 is the largest.
                        strLine = "Eigen" + String.Format("{0:00000}", i + 1) + String.Format(",{0,10:f5}", EigenValue[EigenValue.Length - 1 - i]);
                        sw.Write(strLine + "\r\n");
                    }
                }
                else
                {
                    if (intLang == 0)
                        sw.Write("Didn't calculate Eigen Value.\r\n" +
                        "Check correlation matrix.\r\n");
                    else
                        sw.Write("固有値の計算を行いませんでした。\r\n" +
                        "相関係数行列を確認してください。\r\n");
                }

                // ポリコリック表示
                if (checkOutCorrBox.IsChecked == true)
                {
                    sw.Write("\r\n");
                    sw.Write("\r\n");
                    if (intLang == 0)
                    {
                        sw.Write("[Polychoric correlation matrix]\r\n");
                    }
                    else
                    {
                        sw.Write("ポリコリック相関係数行列\r\n");
                    }
                    // Twelve spaces align the header's first cell with the 12-byte item ID column.
                    strLine = "            ";
                    for (int i = 0; i < intAllItemNum; i++)
                    {
                        strLine += ",";
                        if (enc.GetByteCount(strItemID[i]) < 12)
                        {
                            for (int j = 0; j < (12 - enc.GetByteCount(strItemID[i])); j++)
                            {
                                strLine += " ";
                            }
                        }
                        strLine += strItemID[i];
                    }
                    sw.Write(strLine + "\r\n");

                    strLine = "";
                    for (int i = 0; i < intAllItemNum; i++)
                    {
                        strLine = "";
                        if (enc.GetByteCount(strItemID[i]) < 12)
                        {
                            for (int j = 0; j < (12 - enc.GetByteCount(strItemID[i])); j++)
                            {
                                strLine += " ";
                            }
                        }
                        strLine += strItemID[i];
                        for (int j = 0; j < intAllItemNum; j++)
                        {
                            // A dash is written when either item of the pair is unused.
                            if (intUseItem[i] == 0)
                            {
                                strLine += ",     -------";
                            }
                            else
                            {
                                if (intUseItem[j] == 0)
                                {
                                    strLine += ",     -------";
                                }
                                else
                                {
                                    strLine += String.Format(",{0,12:f5}", TetCorr[i, j]);
                                }
                            }
                        }
                        sw.Write(strLine + "\r\n");
                    }
                }
            }
        }
        #endregion

        #region 計算+固有値表示
        /// <summary>
        /// Runs Basic_Stat, Tet_Corr and Eigen in that order, since each uses fields set by the
        /// earlier ones (intUseItem, NNN, TetCorr, CheckEigen). When eigenvalues are available, it
        /// hides this window and opens OneF3 with the ten largest in descending order. Any
        /// exception shows a failure message and clears CalcOK.
        /// </summary>
        public void calc()
        {
            try
            {
                DoEvents();
                // Reset so that a failure flag from an earlier run does not carry over.
                CheckEigen = true;

                // 基本統計量
                StatusBox.Text += "\r\n";
                if (intLang == 0) StatusBox.Text += "\r\n[Basic Statistics]";
                else StatusBox.Text += "\r\n基礎統計量　計算";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                Basic_Stat();
                DoEvents();

                // ポリコリック相関係数
                StatusBox.Text += "\r\n";
                if (intLang == 0) StatusBox.Text += "\r\n[Polychoric correlation]";
                else StatusBox.Text += "\r\nポリコリック相関係数　計算";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                Tet_Corr();
                DoEvents();

                // 固有値表示
                StatusBox.Text += "\r\n";
                if (intLang == 0) StatusBox.Text += "\r\n[Eigen Value]";
                else StatusBox.Text += "\r\n固有値　計算";
                StatusBox.SelectionStart = StatusBox.Text.Length;
                StatusBox.ScrollToEnd();
                Eigen();
                if (CheckEigen)
                {
                    this.Hide();
                    OneF3 OneFLine = new OneF3();
                    OneFLine.setParent(this);
                    OneFLine.intLang = intLang;
                    // Integer part of the largest eigenvalue; e.g. 2.5 gives 2.
                    OneFLine.YAxis = (int)EigenValue[EigenValue.Length - 1];
                    OneFLine.Owner = this;
                    // Fills Value[0..9] from the top of the ascending array, padding with zeros;
                    // e.g. eigenvalues 0.2, 0.5, 0.8, 2.5 give 2.5, 0.8, 0.5, 0.2 followed by six
                    // zeros. Value must hold at least ten entries.
                    for (int i = 0; i < 10; i++)
                    {
                        if (EigenValue.Length < 10)
                        {
                            if (i >= EigenValue.Length)
                            {
                                OneFLine.Value[i] = 0;
                            }
                            else
                            {
                                OneFLine.Value[i] = EigenValue[EigenValue.Length - 1 - i];
                            }
                        }
                        else
                        {
                            OneFLine.Value[i] = EigenValue[EigenValue.Length - 1 - i];
                        }
                    }

                    OneFLine.Topmost = true;
                    OneFLine.Left = this.Left;
                    OneFLine.Top = this.Top;
                    // The window is hidden while OneF3, owned by it, is shown non-modally.
                    this.Visibility = Visibility.Hidden;
                    OneFLine.Show();
                }

            }
            catch
            {
                if (intLang == 0) MessageBox.Show(this, "Failure !");
                else MessageBox.Show(this, "計算失敗");
                CalcOK = false;
            }
        }
        #endregion

        #region 基礎統計量
        /// <summary>
        /// Uses only used items and non-missing cells. Item mean and SD are taken over the
        /// examinees who answered the item, dividing by that count. Test score mean and SD are
        /// taken over all examinees. Alpha is k/(k−1)·(1 − sum of item variances / test variance)
        /// with k = intUseItemNum.
        /// </summary>
        private void Basic_Stat()
        {
            TestScoreP = 0;
            TestScoreSD = 0;
            alpha = 0;
            dblCP = new double[intAllItemNum];
            dblItemSD = new double[intAllItemNum];
            TestScore = new int[intSubNum];
            NNN = new int[intAllItemNum, intAllItemNum];

            for (int i1 = 0; i1 < intAllItemNum; i1++)
            {
                if (intUseItem[i1] != 0)
                {
                    int p = 0;
                    for (int i2 = 0; i2 < intSubNum; i2++)
                    {
                        if (intData[i2, i1] != 999)
                        {
                            dblCP[i1] += intData[i2, i1];
                            dblItemSD[i1] += intData[i2, i1] * intData[i2, i1];
                            p = p + 1;
                            TestScore[i2] += intData[i2, i1];
                        }
                    }
                    dblCP[i1] = dblCP[i1] / p;
                    // Variance is the mean of squares minus the squared mean; e.g. codes 0, 1, 2
                    // give mean 1, mean square 5/3 and SD sqrt(2/3) ≈ 0.816.
                    dblItemSD[i1] = System.Math.Sqrt(dblItemSD[i1] / p - dblCP[i1] * dblCP[i1]);
                    // Number answering the item, kept as the diagonal of NNN.
                    NNN[i1, i1] = p;
                }
            }
            for (int i = 0; i < intSubNum; i++)
            {
                TestScoreP += TestScore[i];
                TestScoreSD += TestScore[i] * TestScore[i];
            }
            TestScoreP = TestScoreP / intSubNum;
            TestScoreSD = System.Math.Sqrt(TestScoreSD / intSubNum - TestScoreP * TestScoreP);

            // 点双列相関係数の算出 
            dblPB = new double[intAllItemNum];
            for (int i1 = 0; i1 < intAllItemNum; i1++)
            {

                if (intUseItem[i1] != 0)
                {
                    double XX = 0;
                    double YY = 0;
                    double YYY = 0;
                    int p = 0;
                    for (int i2 = 0; i2 < intSubNum; i2++)
                    {
                        if (intData[i2, i1] != 999)
                        {
                            dblPB[i1] += intData[i2, i1] * TestScore[i2];
                            XX += intData[i2, i1];
                            YY += TestScore[i2];
                            YYY += TestScore[i2] * TestScore[i2];
                            p = p + 1;
                        }
                    }
                    XX = XX / p;
                    YY = YY / p;
                    YYY = System.Math.Sqrt(YYY / p - YY * YY);
                    // Pearson correlation between item code and test score over the examinees who
                    // answered the item. The test score mean and SD (YY, YYY) are recomputed on
                    // that same subset.
                    dblPB[i1] = (dblPB[i1] / p - XX * YY) / (dblItemSD[i1] * YYY);
                }
            }
            for (int i1 = 0; i1 < intAllItemNum; i1++)
            {
                if (intUseItem[i1] != 0)
                {
                    alpha += dblItemSD[i1] * dblItemSD[i1];
                }
            }
            // Example: 3 items whose variances sum to 1.5 with a test variance of 3.0 give 3/2 ×
            // (1 − 0.5) = 0.75.
            alpha = Convert.ToDouble(intUseItemNum) / Convert.ToDouble((intUseItemNum - 1)) * (1 - alpha / (TestScoreSD * TestScoreSD));
        }
        #endregion
        #region ポリコリック相関係数
        /// <summary>
        /// For each pair of used items with i1 &lt; i2, builds the contingency table of joint
        /// answers and turns each item's marginal proportions into normal thresholds. It then
        /// bisects rho in [−1, 1] on the sign of the log-likelihood slope. Pairs with i1 &gt; i2
        /// copy the mirrored value computed on an earlier outer pass, so the matrix is symmetric. A
        /// pair nobody answered together is marked 9999 and blocks the eigenvalue step.
        /// </summary>
        private void Tet_Corr()
        {
            TetCorr = new double[intAllItemNum, intAllItemNum];
            for (int i1 = 0; i1 < intAllItemNum; i1++)
            {
                if (intUseItem[i1] != 0)
                {
                    for (int i2 = 0; i2 < intAllItemNum; i2++)
                    {
                        if (intUseItem[i2] != 0)
                        {

                            if (i1 == i2)
                            {
                                TetCorr[i1, i2] = 1;
                            }
                            else
                            {
                                if (i1 < i2)
                                // i1 < i2で計算し、i1 > i2のときはi1 = < i2を代用する．
                                {
                                    // wk[intItemCate[i1], intItemCate[i2]] は クロス集計表の各セルに対応
                                    int[,] wk = new int[intItemCate[i1], intItemCate[i2]];

                                    for (int j = 0; j < intSubNum; j++)
                                    {
                                        if (intData[j, i1] != 999 && intData[j, i2] != 999)
                                        {
                                            // Codes index the table directly, so every code must
                                            // be below its item's intItemCate.
                                            wk[intData[j, i1], intData[j, i2]] += 1;
                                        }
                                    }

                                    // Nの算出
                                    int NN = 0;
                                    for (int k1 = 0; k1 < intItemCate[i1]; k1++)
                                    {
                                        for (int k2 = 0; k2 < intItemCate[i2]; k2++)
                                        {
                                            NN += wk[k1, k2];
                                        }
                                    }
                                    NNN[i1, i2] = NN;

                                    if (NNN[i1, i2] == 0)
                                    {
                                        TetCorr[i1, i2] = 9999;
                                        CheckEigen = false;
                                    }
                                    else
                                    {
                                        // 確率および累積確立の算出
                                        // p[k1,k2]  Cij / Nの算出
                                        // wkA[k1+1], wkB[k2+1] 周辺度数 k = 0は未使用
                                        double[,] p = new double[intItemCate[i1], intItemCate[i2]];
                                        // The marginal proportion of category k is stored at slot
                                        // k+1, leaving slot 0 at 0 for the cumulative sum.
                                        double[] wkA = new double[intItemCate[i1] + 1];
                                        double[] wkB = new double[intItemCate[i2] + 1];
                                        for (int k1 = 0; k1 < intItemCate[i1]; k1++)
                                        {
                                            for (int k2 = 0; k2 < intItemCate[i2]; k2++)
                                            {
                                                p[k1, k2] = Convert.ToDouble(wk[k1, k2]) / Convert.ToDouble(NN);
                                                wkA[k1 + 1] += p[k1, k2];
                                                wkB[k2 + 1] += p[k1, k2];
                                            }
                                        }
                                        // 累積和とp値の計算（異なる）
                                        for (int k1 = 0; k1 < intItemCate[i1]; k1++)
                                        {
                                            // Afterwards slot k holds the proportion below
                                            // category k; e.g. proportions 0.2, 0.5, 0.3 give slot
                                            // 1 = 0.2 and slot 2 = 0.7.
                                            if (k1 != 0)
                                            {
                                                wkA[k1] = wkA[k1] + wkA[k1 - 1];
                                            }
                                        }
                                        for (int k2 = 0; k2 < intItemCate[i2]; k2++)
                                        {
                                            if (k2 != 0)
                                            {
                                                wkB[k2] = wkB[k2] + wkB[k2 - 1];
                                            }
                                        }

                                        // Converts the inner cumulative proportions to standard
                                        // normal thresholds; e.g. 0.2 and 0.7 become about −0.84
                                        // and 0.52.
                                        for (int k1 = 1; k1 < intItemCate[i1]; k1++)
                                        {
                                            wkA[k1] = qnorm(wkA[k1]);
                                        }
                                        for (int k2 = 1; k2 < intItemCate[i2]; k2++)
                                        {
                                            wkB[k2] = qnorm(wkB[k2]);
                                        }
                                        // Sentinels for minus and plus infinity: BND returns 0 for
                                        // −99 and dbnorm returns 0 for ±99, so the outer cells are
                                        // open-ended.
                                        wkA[0] = -99;
                                        wkB[0] = -99;
                                        wkA[intItemCate[i1]] = 99;
                                        wkB[intItemCate[i2]] = 99;

                                        // Bivariate normalの塗りつぶし計算
                                        double sum1 = 0.0;
                                        double I1 = -1;
                                        double I2 = 1;
                                        double sum2 = 0;
                                        int counter = 0;
                                        // Stops when the interval is narrower than 0.0001, after
                                        // 101 steps, or when the slope is exactly zero; sum1 is
                                        // the last midpoint tried.
                                        while (I1 + 0.0001 < I2 && counter <= 100)
                                        {
                                            counter = counter + 1;
                                            sum1 = (I1 + I2) / 2.0;
                                            sum2 = 0;
                                            double wk2 = 0;
                                            for (int k1 = 1; k1 < intItemCate[i1] + 1; k1++)
                                            {
                                                for (int k2 = 1; k2 < intItemCate[i2] + 1; k2++)
                                                {
                                                    // Cell probability by inclusion–exclusion of the
                                                    // bivariate normal CDF at the four corners of the
                                                    // threshold rectangle.
                                                    wk2 = BND(wkA[k1], wkB[k2], sum1) - BND(wkA[k1 - 1], wkB[k2], sum1) - BND(wkA[k1], wkB[k2 - 1], sum1) + BND(wkA[k1 - 1], wkB[k2 - 1], sum1);

                                                    // The same corner combination of the bivariate
                                                    // density is the derivative in rho of the cell
                                                    // probability, so sum2 is the slope of the
                                                    // log-likelihood, the sum of count times log cell
                                                    // probability.
                                                    sum2 += wk[k1 - 1, k2 - 1] / wk2 * (dbnorm(wkA[k1], wkB[k2], sum1) - dbnorm(wkA[k1 - 1], wkB[k2], sum1) - dbnorm(wkA[k1], wkB[k2 - 1], sum1) + dbnorm(wkA[k1 - 1], wkB[k2 - 1], sum1));
                                                }
                                            }
                                            if (sum2 == 0)
                                            {
                                                sum1 = (I1 + I2) / 2.0;
                                                break;
                                            }
                                            else
                                            {
                                                // A positive slope means the likelihood rises with
                                                // rho, so the lower bound moves up; a negative slope
                                                // moves the upper bound down.
                                                if (sum2 > 0)
                                                {
                                                    I1 = sum1;
                                                }
                                                else
                                                {
                                                    if (sum2 < 0)
                                                    {
                                                        I2 = sum1;
                                                    }
                                                }
                                            }
                                        }
                                        TetCorr[i1, i2] = sum1;
                                    }
                                }
                                else
                                {
                                    TetCorr[i1, i2] = TetCorr[i2, i1];
                                    NNN[i1, i2] = NNN[i2, i1];
                                }
                            }
                        }
                    }
                    // Progress line per used item once its row is done.
                    DoEvents();
                    StatusBox.Text += "\r\n" + strItemID[i1] + " completed !";
                    StatusBox.SelectionStart = StatusBox.Text.Length;
                    StatusBox.ScrollToEnd();
                }
            }
        }
        #endregion


        #region 固有値表示
        /// <summary>
        /// Applies the Jacobi method to the submatrix of TetCorr for used items. It repeatedly
        /// picks the off-diagonal entry of largest magnitude and rotates to zero it, until every
        /// off-diagonal magnitude is below 1e-5. The remaining diagonal gives the eigenvalues,
        /// sorted ascending, while VE accumulates the rotations starting from the identity. When
        /// CheckEigen is false, only a warning is shown and EigenValue is not reassigned.
        /// </summary>
        public void Eigen() //固有値計算
        {
            if (!CheckEigen)
            {
                if (intLang == 0) MessageBox.Show(this, "Failed to calculate correlation.\r\nCheck Output File.", "Warning");
                else MessageBox.Show(this, "いくつかの項目セットで相関係数の算出に失敗しました。\r\n出力ファイルを確認してください。", "Warning");
            }
            else
            {
                //ヤコビ法
                VE = new double[intUseItemNum, intUseItemNum];
                double[,] wk = new double[intUseItemNum, intUseItemNum];
                // ii and jj are compact indexes that leave out unused items; e.g. with items 0 and
                // 2 used, TetCorr[2,2] goes to wk[1,1].
                int ii = 0;
                // 使用項目のみ計算
                for (int i1 = 0; i1 < intAllItemNum; i1++)
                {
                    int jj = 0;
                    if (intUseItem[i1] != 0)
                    {
                        for (int i2 = 0; i2 < intAllItemNum; i2++)
                        {
                            if (intUseItem[i2] != 0)
                            {
                                wk[ii, jj] = TetCorr[i1, i2];
                                VE[ii, jj] = 0.0;
                                jj += 1;
                            }
                        }
                        VE[ii, ii] = 1.0;
                        ii += 1;
                    }
                }


                double EPS = 0.00001;
                double aMax = -10.0;
                int i = 0;
                int j = 0;
                double Ajj = 0;
                double Aii = 0;
                double Ajj_Aii = 0;
                double Amax = 0;
                double wkA = 0;
                double wkB = 0;
                double qqq = Math.Abs(System.Math.Pow(0.5, 0.5));

                // Starting values only; both are recomputed before the first rotation.
                double cos = qqq;
                double sin = -1.0 / (2.0 * qqq);
                double wk5 = 0;
                double wk6 = 0;
                while (true)
                {
                    //非対角要素が最大となるA[i,j]の検索
                    aMax = -10.0;
                    // Searches only the strict lower triangle, relying on wk staying symmetric.
                    for (int i1 = 1; i1 < intUseItemNum; i1++)
                    {
                        for (int i2 = 0; i2 < i1; i2++)
                        {
                            if (System.Math.Abs(wk[i1, i2]) > aMax)
                            {
                                aMax = System.Math.Abs(wk[i1, i2]);
                                i = i1;
                                j = i2;
                            }
                        }
                    }
                    // 収束判定
                    if (aMax < EPS) break;

                    //回転
                    Amax = wk[i, j];
                    Aii = wk[i, i];
                    Ajj = wk[j, j];
                    // Mean and half-difference of the two diagonal entries; with wkA as their
                    // radius, cos and sin are the cosine and sine of twice the rotation angle.
                    Ajj_Aii = (Aii + Ajj) / 2;
                    wkB = (Aii - Ajj) / 2;
                    wkA = Math.Sqrt(Amax * Amax + wkB * wkB);
                    cos = Math.Abs(wkB) / wkA;
                    sin = -1.0 * Math.Sign(wkB) * Amax / wkA;
                    // Equal diagonal entries set the double-angle sine to −1 (a 45-degree
                    // rotation).
                    if (wkB == 0) sin = -1.0;
                    // Half-angle step: qqq becomes cos θ and sin becomes sin 2θ / (2 cos θ), i.e.
                    // sin θ.
                    qqq = Math.Sqrt((1 + cos) / 2);
                    sin = sin / (2 * qqq);

                    // Updates rows and columns i and j together, mirroring each change to keep wk
                    // symmetric, and applies the same rotation to VE's columns.
                    for (int i1 = 0; i1 < intUseItemNum; i1++)
                    {
                        Aii = wk[i1, i];
                        Ajj = wk[i1, j];
                        wk[i1, i] = Aii * qqq - Ajj * sin;
                        wk[i, i1] = wk[i1, i];
                        wk[i1, j] = Aii * sin + Ajj * qqq;
                        wk[j, i1] = wk[i1, j];
                        wk5 = VE[i1, i];
                        wk6 = VE[i1, j];
                        VE[i1, i] = wk5 * qqq - wk6 * sin;
                        VE[i1, j] = wk5 * sin + wk6 * qqq;
                    }
                    // New diagonal values are the mean plus or minus the rotated half-difference;
                    // the pivot pair is set to exactly 0 rather than left with rounding residue.
                    wkA = wkB * cos - Amax * 2 * qqq * sin;
                    wk[i, i] = Ajj_Aii + wkA;
                    wk[j, j] = Ajj_Aii - wkA;
                    wk[i, j] = 0;
                    wk[j, i] = 0;
                }

                EigenValue = new double[intUseItemNum];
                for (int i1 = 0; i1 < intUseItemNum; i1++)
                {
                    EigenValue[i1] = wk[i1, i1];
                }
                // Ascending order; callers read from the end for the largest.
                Array.Sort(EigenValue);
            }
        }
        #endregion

        #region 標準正規分布の分位関数
        /// <summary>
        /// Approximates the standard normal quantile. With q = −ln(4p(1−p)), it returns sqrt(q
        /// times a fixed degree-10 polynomial in q), positive above 0.5 and negated below; exactly
        /// 0.5 gives 0. Because 4p(1−p) is symmetric in p, both branches compute the same q.
        /// </summary>
        public double qnorm(double qn)
        {
            double[] a = new double[]{
            1.5707962880, 0.037069879060, -0.00083643535890, -0.00022509471760, 0.0000068412182990,
            0.0000058242385150, -0.0000010452749700, 0.000000083609370170, -0.0000000032310812770,
            0.000000000036577630360, 0.0000000000006936233982 };

            if (qn == 0.5) return (0.0);
            if (qn > 0.5)
            {
                double pp = qn; // Upper tail probability that Z = z given
                double qq = -1 * Math.Log(4 * pp * (1 - pp));
                double ans = a[0];
                for (int i = 1; i < 11; i++)
                {
                    ans += a[i] * Math.Pow(qq, Convert.ToDouble(i));
                }
                return (Math.Sqrt(ans * qq));
            }
            else
            {
                double pp = 1 - qn; // Upper tail probability that Z = z given
                double qq = -1 * Math.Log(4 * pp * (1 - pp));
                double ans = a[0];
                for (int i = 1; i < 11; i++)
                {
                    ans += a[i] * Math.Pow(qq, Convert.ToDouble(i));
                }
                return (-1 * Math.Sqrt(ans * qq));
            }
        }
        #endregion
        #region 標準正規分布の累積確立
        /// <summary>
        /// Standard normal CDF from a fixed fifth-degree polynomial in t = 1/(1 + 0.2316419|z|)
        /// times the density, clamped to 0 or 1 beyond ±6. For example, z = 0 gives t = 1 and a
        /// coefficient sum of 1.2533, so 1 − 0.39894 × 1.2533 ≈ 0.5.
        /// </summary>
        public double ND(double z)
        {
            double b1 = 0.31938153;
            double b2 = -0.356563782;
            double b3 = 1.781477937;
            double b4 = -1.821255978;
            double b5 = 1.330274429;
            double p = 0.2316419;
            double c_ = 0.3989423;

            if (z > 6.0)
            {
                return 1.0;
            }
            else if (z < -6.0)
            {
                return 0.0;
            }

            double qq = Math.Abs(z);
            double t = 1.0 / (1.0 + qq * p);

            double pdf = c_ * Math.Exp((-z) * (z / 2.0));
            double cdf = ((((b5 * t + b4) * t + b3) * t + b2) * t + b1) * t;
            cdf = 1.0 - pdf * cdf;

            // The polynomial is evaluated on |z|, so a negative z takes the complement.
            if (z < 0.0) cdf = 1.0 - cdf;
            return cdf;
        }
        #endregion
        #region p(z1 = x, z2 = y | rho)
        /// <summary>
        /// Bivariate standard normal density with correlation rho at (x, y); the ±99 sentinels give
        /// 0, since the density vanishes at infinity. Needs |rho| &lt; 1.
        /// </summary>
        public double dbnorm(double x, double y, double rho)
        {
            if (x == 99 || y == 99) return 0;
            if (x == -99 || y == -99) return 0;

            return 1.0 / Math.Sqrt(2 * Math.PI * (1.0 - rho * rho)) * Math.Exp(-1.0 * (x * x - 2.0 * rho * x * y + y * y) / (2.0 * (1 - rho * rho)));
        }
        #endregion

        #region BVN計算での各点の計算
        /// <summary>
        /// Exponential term evaluated at each node pair of the weighted sum in BND.
        /// </summary>
        public double tempF(double x, double y, double aprime, double bprime, double rho)
        {
            return Math.Exp(aprime * (2 * x - aprime) + bprime * (2 * y - bprime) + 2 * rho * (x - aprime) * (y - bprime));
        }
        #endregion
        #region Bivariate standard normalを実際に計算する。
        /// <summary>
        /// Bivariate standard normal CDF P(Z1 ≤ a, Z2 ≤ b) with correlation rho. The case a, b, rho
        /// ≤ 0 is computed directly as a fixed 4 × 4 weighted sum of tempF. Other sign combinations
        /// are reduced to it through symmetry identities that use ND and recursive calls, and 999.0
        /// is returned when no case matches. A limit of −99 means minus infinity and gives 0.
        /// </summary>
        public double BND(double a, double b, double rho)
        {
            if (a == -99 || b == -99) return 0.0;

            if (a <= 0.0 && b <= 0.0 && rho <= 0.0)
            {
                double a1 = a / Math.Sqrt(2.0 * (1.0 - rho * rho));
                double b1 = b / Math.Sqrt(2.0 * (1.0 - rho * rho));
                double[] w = new double[4] { 0.3253030, 0.4211071, 0.1334425, 0.006374323 };
                double[] x = new double[4] { 0.1337764, 0.6243247, 1.3425378, 2.2626645 };
                double ans = 0.0;
                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        ans += w[i] * w[j] * tempF(x[i], x[j], a1, b1, rho);
                    }
                }
                ans = ans * Math.Sqrt(1 - rho * rho) / Math.PI;
                return ans;
            }
            else
            {
                if (a * b * rho <= 0.0)
                {
                    if (a <= 0.0 && b >= 0.0 && rho >= 0.0)
                    {
                        // P(Z1 ≤ a, Z2 ≤ b) = Φ(a) − P(Z1 ≤ a, −Z2 < −b), and negating Z2 flips
                        // the sign of rho.
                        return (ND(a) - BND(a, -1 * b, -1 * rho));
                    }
                    else if (a >= 0.0 && b <= 0.0 && rho >= 0.0)
                    {
                        return (ND(b) - BND(-1 * a, b, -1 * rho));
                    }
                    else if (a >= 0.0 && b >= 0.0 && rho <= 0.0)
                    {
                        // With both limits positive, P = Φ(a) + Φ(b) − 1 + P(Z1 ≤ −a, Z2 ≤ −b),
                        // with rho unchanged.
                        return (ND(a) + ND(b) - 1 + BND(-1 * a, -1 * b, rho));
                    }
                }
                else
                {
                    if (a * b * rho >= 0.0)
                    {
                        // Splits into two terms, each with one limit at 0, using the correlations
                        // cc and dd. e subtracts 0 when a and b share a sign and 1/2 when they
                        // differ.
                        double wk = Math.Sqrt(a * a - 2.0 * rho * a * b + b * b);
                        double cc = (rho * a - b) * Math.Sign(a) / wk;
                        double dd = (rho * b - a) * Math.Sign(b) / wk;
                        double e = ((1.0 - Math.Sign(a) * Math.Sign(b)) / 4.0);
                        return (BND(a, 0, cc) + BND(b, 0, dd) - e);
                    }
                }
            }
            return 999.0;
        }
        #endregion

        #region 度数分布の表作成
        /// <summary>
        /// Counts responses for item j into a table that grows on demand to the highest code plus
        /// one, counting missing answers separately. The item is used only when every category from
        /// 0 up to its highest code has at least one response; e.g. codes 0, 2, 2 give counts 1, 0,
        /// 2 and the item is dropped. An item with only missing answers keeps a single zero count
        /// and is dropped too.
        /// </summary>
        public void CalcFreq(int j)
        {
            intRawFreqgjc[0][j] = new int[1];
            intRawOmitFreq[0][j] = 0;
            for (int i = 0; i < intSubNum; i++)
            {
                if (intData[i, j] == 999)
                {
                    intRawOmitFreq[0][j] += 1;
                }
                else
                {
                    if (intData[i, j] > intRawFreqgjc[0][j].Length - 1)
                    {
                        // Resize keeps the existing counts and zero-fills the new slots.
                        Array.Resize(ref intRawFreqgjc[0][j], intData[i, j] + 1);
                        intRawFreqgjc[0][j][intData[i, j]] += 1;
                    }
                    else
                    {
                        intRawFreqgjc[0][j][intData[i, j]] += 1;
                    }
                }
            }
            intUseItem[j] = 1;

            // 各度数が1つ以上あるか？
            for(int i = 0;i<intRawFreqgjc[0][j].Length;i++)
            {
                if (intRawFreqgjc[0][j][i] == 0)
                {
                    intUseItem[j] = 0;
                }
            }
        }
        #endregion
    }
}
