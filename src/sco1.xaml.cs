/*
 * Collects settings for a fixed-column response file, reads it, and turns it into per-group,
 * per-item response counts before handing off to the next window. ReadData first reads the opening
 * line to count items, then calls ReadFullData, which reads the whole file twice. The first pass
 * counts lines and the second fills intData, intGroup, intGroupSubNum and extData. CalcFreq is
 * then run once per item to build intRawFreqgjc, intRawOmitFreq and intUseItem from that data.
 * Finally this window hides, and a Sco2 window gets this instance through setParent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;

namespace EasyEstimation
{
    /// <summary>
    /// Window for reading response data.
    /// </summary>
    public partial class Sco1 : Window
    {   
        /// <summary>
        /// Parent window stored by setParent; the shown code only stores it and never reads it.
        /// </summary>
        MainWindow f1 = null;
        /// <summary>
        /// Display language: 0 selects the English labels and messages, any other value the
        /// Japanese ones.
        /// </summary>
        public int intLang = 0;
        /// <summary>
        /// Responses indexed [subject, item], with the value 999 marking an omitted response and
        /// other values being zero-based categories.
        /// </summary>
        public int[,] intData;
        public int intSubNum;
        public int intGroupNum = 2;
        /// <summary>
        /// Indexed [item, group]: number of subjects in that group whose response to that item is
        /// not omitted.
        /// </summary>
        public int[,] intGroupSubNum;
        /// <summary>
        /// Zero-based group of each subject, in file line order.
        /// </summary>
        public int[] intGroup;
        public int intAllItemNum;
        public int intUseItemNum;
        public string[] strItemID = null;
        public int[][] intItemCateNum_jc = null;
        public string omitChar = "";
        public int[] intUseItem = null;
        public int[][] ItemResNum_jc = null;
        public int[] ItemResNum = null;
        /// <summary>
        /// 1 when the data's minimum value is 1 and 0 when it is 0, taken from Combo01Box at the
        /// start of ReadData.
        /// </summary>
        public int intCheck01Start = 1;
        /// <summary>
        /// Output path derived from the dropped file name, with "Chg" inserted before the
        /// extension.
        /// </summary>
        public string strOutFile = "";
        public int[] PrintItemRes = null;
        /// <summary>
        /// Response counts indexed [group][item][category]; each innermost array grows to the
        /// highest category seen plus one.
        /// </summary>
        public int[][][] intRawFreqgjc = null;
        /// <summary>
        /// Omitted-response counts indexed [group][item].
        /// </summary>
        public int[][] intRawOmitFreq = null;
        /// <summary>
        /// Leading text of each line up to the response-data column, kept per subject.
        /// </summary>
        public string[] extData = null;
        /// <summary>
        /// Set true by ReadFullData only when the whole file has been read; ReadData stops when it
        /// is false.
        /// </summary>
        public bool CalcOK;

        public Sco1()
        {
            InitializeComponent();
        }
        public void setParent(MainWindow parent)
        {
            f1 = parent;
        }

        /// <summary>
        /// Shows the owner again before closing, so the window that opened this one comes back into
        /// view.
        /// </summary>
        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            Owner.Show();
            this.Close();
        }

        /// <summary>
        /// Rewrites every label for the current intLang and unchecks the other language's menu
        /// item.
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
                textBlock8.Text = "Minimum value in Data";
                textBlockGroupNum.Text = "Number of Group";
                textBlockGroupCol.Text = "Group Column";
                MenuJapanese.IsChecked = false;
            }
            else
            {
                textBlock1.Text = "データファイル";
                textBlock2.Text = "ID開始桁";
                textBlock3.Text = "IDの文字数";
                textBlock4.Text = "反応データ開始桁";
                textBlock5.Text = "欠測値文字列";
                textBlock8.Text = "データの最小値";
                textBlockGroupNum.Text = "集団の数";
                textBlockGroupCol.Text = "集団変数の位置";
                MenuEnglish.IsChecked = false;
            }
        }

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
        /// Pushes a nested dispatcher frame and queues a Background-priority callback that ends it,
        /// so all pending higher-priority work such as layout, rendering and input runs before
        /// control returns.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(ExitFrames), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Callback queued by DoEvents; clearing Continue makes PushFrame return.
        /// </summary>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Applies the starting language to the menu and labels, and disables the group-column box
        /// until the group count becomes something other than 1.
        /// </summary>
        private void Scoring1_Loaded(object sender, RoutedEventArgs e)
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
            this.Change_Lang();	// 言語リソース反映
            Combo01Box.SelectedIndex = 1;
            GroupColBox.IsEnabled = false;
            GroupColBox.Background = new SolidColorBrush(Colors.Gray);

            //データファイルが指定されていない事が明示されるように赤い文字で表示する
            DataFileBox.Foreground = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// Brings this window to the front while something is dragged over it.
        /// </summary>
        private void Scoring1_PreviewDragOver(object sender, DragEventArgs e)
        {
            this.Activate();	// 本ウインドウを最前面に出す
        }

        /// <summary>
        /// Accepts only file drops. Without marking the event handled, the TextBox's own drag
        /// handling would run, and it does not accept file drops.
        /// </summary>
        private void DataFileBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)){
                e.Effects = DragDropEffects.All;
            }else{
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true; // これによりウインドウ枠部分にドラッグした場合にフォーカスが移らずに済む
        }

        /// <summary>
        /// Puts the dropped path into DataFileBox and derives strOutFile from it.
        /// </summary>
        private void DataFileBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] dropName = (string[])e.Data.GetData(DataFormats.FileDrop);
                // With several files dropped, each one overwrites the box, so the last file in the
                // drop list is the one kept.
                foreach (string fileName in dropName)
                {
                    this.DataFileBox.Text = fileName;	// ファイル名反映
                }
                string fname = DataFileBox.Text;
                // Splits at the last dot. For "C:\d\resp.txt", tmp1 is "C:\d\resp" and tmp2 is
                // ".txt", giving "C:\d\respChg.txt". With no dot, tmp2 is empty and "Chg" is
                // appended at the end.
                int lngExtEnd = fname.LastIndexOf(".");
                if (lngExtEnd < 0) lngExtEnd = fname.Length;
                int lngElm = fname.Length - lngExtEnd;
                string tmp1 = fname.Remove(lngExtEnd, lngElm);
                string tmp2 = fname.Remove(0, lngExtEnd);
                strOutFile = tmp1 + "Chg" + tmp2;

                //反転文字だった文字の色を黒色に戻す
                DataFileBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void ReadDataButton_Click(object sender, RoutedEventArgs e)
        {
            ReadData();
        }

        /// <summary>
        /// Validates the inputs, sizes the item arrays from the first line, runs the full read and
        /// counting, then opens Sco2. Any exception not caught further in ends in a single "Fail to
        /// read Data File" message.
        /// </summary>
        public void ReadData()
        {
            try{
                // Combo01Box's text is compared with "1" here and with "0" in ReadFullData; the
                // two checks together decide whether responses are shifted down by one.
                if (Combo01Box.Text == "1")
                {
                    intCheck01Start = 1;
                }
                else
                {
                    intCheck01Start = 0;
                }

                string fileName = DataFileBox.Text;
                if (File.Exists(fileName))
                {
                    StreamReader srFile = null;
                    string strLines;
                    // Only the first line is read here, and it is used to count the items.
                    using (srFile = new StreamReader(fileName, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        strLines = srFile.ReadLine();
                    }
                  
                    bool CheckGroupCol = false;
                    // The loop body either parses the group column and ends the loop, or shows a
                    // message and leaves ReadData. GroupColBox must hold an integer even when only
                    // one group is used, because it is parsed here either way.
                    while (CheckGroupCol == false)
                    {
                        try{
                            Convert.ToInt32(GroupColBox.Text);
                            CheckGroupCol = true;
                        }
                        catch{
                            if (intLang == 0)
                            {
                                MessageBox.Show(this, "Fail to read Group column !");
                            }
                            else
                            {
                                MessageBox.Show(this,
                                    "グループ変数読み込み失敗！");
                            }
                            return;
                        }
                    }

                    int intDataCol = 5;
                    bool CheckDataCol = false;
                    while (CheckDataCol == false)
                    {
                        try
                        {
                            // DataColBox holds the 1-based column where response data begins;
                            // everything before it is the leading part of the line.
                            intDataCol = Convert.ToInt32(DataColBox.Text);
                            CheckDataCol = true;
                        }
                        catch
                        {
                            if (intLang == 0)
                            {
                                MessageBox.Show(this, "Fail to read ID column !");
                            }
                            else
                            {
                                MessageBox.Show(this,
                                    "IDの桁数読み込み失敗!");
                            }
                            return;
                        }
                    }
                    omitChar = OmitBox.Text;

                    // An empty omit box falls back to "N" as the omitted-response character.
                    if (omitChar == "") omitChar = "N";
                    // Drops the leading columns so only the response characters remain.
                    strLines = strLines.Remove(0, intDataCol - 1);

                    // Counts the remaining characters one at a time, so the item count equals the
                    // length of the first line minus intDataCol - 1. A 40-character line with data
                    // column 11 gives 30 items.
                    int j = 0;
                    while (true)
                    {
                        if (strLines == "")
                        {
                            break;
                        }
                        else
                        {
                            j++; // 項目数
                            strLines = strLines.Remove(0, 1);
                        }
                    }

                    intAllItemNum = j;
                    intUseItem = new int[intAllItemNum];
                    strItemID = new string[intAllItemNum];
                    for (j = 0; j < intAllItemNum; j++)
                    {
                        // Item labels are numbered from 1 and zero-padded to three digits:
                        // "Item001", "Item002", and so on.
                        strItemID[j] = string.Format("Item{0:000}", j + 1);
                    }

                    // Must run before ReadFullData, which uses intGroupNum and increments
                    // intGroupSubNum without allocating it.
                    intGroupNum = Convert.ToInt32(GroupNumBox.Text);
                    intGroupSubNum = new int[intAllItemNum, intGroupNum];

                    // The DoEvents calls around showing the Wait window let it render before
                    // ReadFullData blocks the UI thread.
                    DoEvents();
                    Wait wait = new Wait();
                    wait.Show();
                    DoEvents();

                    ReadFullData();

                    wait.Close();
                    // ReadFullData leaves CalcOK false when it shows its own error message, so no
                    // further message is shown here.
                    if (!CalcOK) return;

                    // The outer two levels are allocated here; CalcFreq fills the innermost arrays
                    // for each item.
                    intRawFreqgjc = new int[intGroupNum][][];
                    intRawOmitFreq = new int[intGroupNum][];
                    for(int g = 0; g < intGroupNum; g++){
                        intRawFreqgjc[g] = new int[intAllItemNum][];
                        intRawOmitFreq[g] = new int[intAllItemNum];
                    }
                    for (int i = 0; i < intAllItemNum; i++)
                    {
                        CalcFreq(i);
                    }

                    //本クラスの親、thisを引数に指定して新規インスタンスを生成する
                    Sco2 newWindow = new Sco2();
                    newWindow.setParent(this);
                    newWindow.Owner = this;
                    newWindow.intLang = intLang;
                    newWindow.Topmost = true;
                    newWindow.Left = this.Left;
                    newWindow.Top = this.Top;
                    // This window is hidden, not closed, so its public fields stay available to
                    // Sco2 through the setParent reference.
                    Visibility = Visibility.Hidden;
                    newWindow.Show();
                }
                else
                {
                    if (intLang == 0)
                    {
                        MessageBox.Show(this, "No Data file !");
                    }
                    else
                    {
                        MessageBox.Show(this,
                            "データファイルが見つかりません！");
                    }
                }

            }catch{
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Fail to read Data File!");
                }
                else
                {
                    MessageBox.Show(this,
                        "データファイル読み込み失敗!");
                }
            }
        }


        // データ読み込み
        public void ReadFullData()
        {
            int i = 0;
            int lineNum = 0;
            CalcOK = false;
            try{
                // The initial values 18 and 33 are replaced by the parsed box values before use; a
                // parse failure returns first.
                int GroupCol = 18;
                bool CheckGroupCol = false;
                while (CheckGroupCol == false)
                {
                    try
                    {
                        GroupCol = Convert.ToInt32(GroupColBox.Text);
                        CheckGroupCol = true;
                    }
                    catch
                    {
                        if (intLang == 0)
                        {
                            MessageBox.Show(this, "Fail to read Group column !");
                        }
                        else
                        {
                            MessageBox.Show(this,
                                "グループ変数読み込み失敗！");
                        }
                        return;
                    }
                }

                int DataCol = 33;
                bool CheckDataCol = false;
                while (CheckDataCol == false)
                {
                    try
                    {
                        DataCol = Convert.ToInt32(DataColBox.Text);
                        CheckDataCol = true;
                    }
                    catch
                    {
                        if (intLang == 0)
                        {
                            MessageBox.Show(this, "Fail to read ID column !");
                        }
                        else
                        {
                            MessageBox.Show(this,
                                "IDの桁数読み込み失敗!");
                        }
                        return;
                    }
                }

                string fileName = DataFileBox.Text;
                if (File.Exists(fileName))
                {
                    StreamReader srFile = null;
                    using (srFile = new StreamReader(fileName, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        intSubNum = 0;
                        // The first pass only counts lines, so intSubNum can size the per-subject
                        // arrays before the second pass fills them.
                        while (srFile.ReadLine() != null)
                        {
                            intSubNum++;
                        }
                    }
                                             
                    using (srFile = new StreamReader(fileName, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        string strLines = "";
                        intData = new int[(this.intSubNum), (this.intAllItemNum)];
                        intGroup = new int[this.intSubNum];
                        int[] intItemCate = new int[intAllItemNum];

                        i = 0;
                        extData = new string[intSubNum];
                      
                        while ((strLines = srFile.ReadLine()) != null)
                        {
                            int j = 0;
                            // With one group, every subject is in group 0 and the group column is
                            // never read.
                            if (intGroupNum == 1)
                            {
                                intGroup[i] = 0;
                            }
                            else
                            {
                                // Reads a single digit at the 1-based group column and makes it
                                // zero-based: the character '2' becomes group 1.
                                intGroup[i] = Convert.ToInt32(strLines.Substring(GroupCol - 1, 1)) - 1;
                            }
                            for (int k = 0; k < intAllItemNum; k++)
                            {
                                intGroupSubNum[k, intGroup[i]]++;
                            }
                            extData[i] = strLines.Substring(0, DataCol - 1);
                            strLines = strLines.Remove(0, DataCol - 1);
                            while (true)
                            {
                                if (j == intAllItemNum)
                                {
                                    break;
                                }
                                else
                                {
                                    // Compares one character with omitChar, so only a
                                    // single-character omit string can ever match.
                                    if (strLines.Substring(j, 1) == omitChar)
                                    {
                                        intData[i, j] = 999;
                                        intGroupSubNum[j, intGroup[i]]--;
                                    }
                                    else if (Convert.ToInt32(strLines.Substring(j, 1), 16) >= 0 &&
                                      Convert.ToInt32(strLines.Substring(j, 1), 16) < 16)
                                    {
                                        // When the minimum is 1, responses are shifted down so
                                        // categories start at 0: '3' is stored as 2. When the
                                        // minimum is 0, the value is stored as is.
                                        if (Combo01Box.Text == "0")
                                        {
                                            intData[i, j] = Convert.ToInt32(strLines.Substring(j, 1), 16);
                                        }
                                        else
                                        {
                                            intData[i, j] = Convert.ToInt32(strLines.Substring(j, 1), 16) - 1;
                                        }
                                        if (intData[i, j] + 1 > intItemCate[j]) intItemCate[j] = intData[i, j] + 1;
                                    }
                                    else
                                    {
                                        if (intLang == 0)
                                        {
                                            MessageBox.Show(this, "Faile to read data file.\r\nLine " + (i + 1).ToString());
                                        }
                                        else
                                        {
                                            MessageBox.Show(this, "データファイル読み込み失敗!　" + (i + 1).ToString() + "行目");
                                        }
                                        srFile.Close();
                                        break;
                                    }
                                }
                                j++;
                            }
                            i++;
                            // Holds the 1-based number of the next line to be read; the catch
                            // block reports it if that read fails.
                            lineNum = i + 1;
                        }
                    }
                    CalcOK = true;
                }else{
                    if (intLang == 0)
                    {
                        MessageBox.Show(this, "No Data file ! ");
                    }
                    else
                    {
                        MessageBox.Show(this,
                             "データファイルが見つかりません！");
                    }
                }
            }catch{
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Fail to read Data File !\r\nLine " + lineNum);
                }
                else
                {
                    MessageBox.Show(this,
                        "データファイル読み込み失敗!\r\nLine " + lineNum);
                }

                this.Owner.Show();
                this.Close();
            }
        }

        // 度数分布データ集計処理
        public void CalcFreq(int j)
        {
            for (int g = 0; g < this.intGroupNum; g++)
            {
                // Each group starts with a one-slot array, so category 0 always exists even if no
                // response falls into it.
                intRawFreqgjc[g][j] = new int[1];
                intRawOmitFreq[g][j] = 0;
            }
            for (int i = 0; i < intSubNum; i++)
            {
                if (intData[i, j] == 999)
                {
                    intRawOmitFreq[intGroup[i]][j]++;
                }
                else if (intData[i, j] > (intRawFreqgjc[intGroup[i]][j].Length - 1))
                {
                    // 最大値対応
                    Array.Resize(ref intRawFreqgjc[intGroup[i]][j], intData[i, j] + 1);
                    intRawFreqgjc[intGroup[i]][j][intData[i, j]] += 1;
                }
                else
                {
                    intRawFreqgjc[intGroup[i]][j][intData[i, j]] += 1;
                }
            }

            // The item stays marked used only if every category up to the highest seen has at
            // least one response in group 0. In the [1,0,1] example, category 1 is empty, so the
            // item is marked 0.
            intUseItem[j] = 1;
            for (int c = 0; c < intRawFreqgjc[0][j].Length; c++)
            {
                if (intRawFreqgjc[0][j][c] == 0)
                {
                    intUseItem[j] = 0;	// 未使用のマーク
                }
            }

        }

        /// <summary>
        /// Clears any text that int.TryParse rejects. A leading sign still passes. Setting the text
        /// to empty raises the event again, but empty text is simply cleared again.
        /// </summary>
        private void IDColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tx1 = (TextBox)sender;
            int intTmp;
            if (!int.TryParse(tx1.Text, out intTmp) || tx1.Text == "")
            {
                tx1.Text = "";
            }
        }
        private void IDNumBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tx1 = (TextBox)sender;
            int intTmp;
            if (!int.TryParse(tx1.Text, out intTmp) || tx1.Text == "")
            {
                tx1.Text = "";
            }
        }
        private void DataColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tx1 = (TextBox)sender;
            int intTmp;
            if (!int.TryParse(tx1.Text, out intTmp) || tx1.Text == "")
            {
                tx1.Text = "";
            }
        }

        /// <summary>
        /// Replaces invalid, empty or zero group counts with "1". GroupColBox can still be null
        /// while the XAML is being loaded, and it is enabled only when more than one group is
        /// requested.
        /// </summary>
        private void GroupNumBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tx1 = (TextBox)sender;
            int intTmp;
            if (!int.TryParse(tx1.Text, out intTmp) || tx1.Text == "" || tx1.Text == "0")
            {
                tx1.Text = "1";
            }
            if (this.GroupColBox != null)
            {
                if (tx1.Text == "1")
                {
                    this.GroupColBox.IsEnabled = false;
                    this.GroupColBox.Background = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    this.GroupColBox.IsEnabled = true;
                    this.GroupColBox.Background = new SolidColorBrush(Colors.White);
                }
            }
        }
        /// <summary>
        /// Clears anything that is not an integer, which makes the group-column parse in ReadData
        /// fail and show its message.
        /// </summary>
        private void GroupColBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tx1 = (TextBox)sender;
            int intTmp;
            if (!int.TryParse(tx1.Text, out intTmp) || tx1.Text == "")
            {
                tx1.Text = "";
            }
        }
    }
}
