/*
 * Lets the user choose which items enter estimation, pick a response model and optionally load
 * fixed item parameters, with everything read from and written back to the parent Para1 window
 * held in f1. On load it builds a four-column DataTable (ID, Use, Parameter, Fix) bound to the
 * grid, with one row per item in f1's item order, so a row index doubles as an item index into
 * f1's arrays. The Use buttons, row clicks and file drop edit that table, and a dropped file also
 * writes IDs and fixed parameters straight into f1. Item IDs, Use flags, the model code and the
 * asymptote value reach f1 in OKButton_Click. setParent must run before the window loads.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Linq;


namespace EasyEstimation
{
    public partial class Para2 : Window
    {
        /// <summary>
        /// Parent window. Every handler reads item counts, IDs and frequency arrays from it, so it
        /// must be set through setParent before the Loaded event fires.
        /// </summary>
        private Para1 f1;
        /// <summary>
        /// Selects the label language in ParaItemSel_Loaded: 0 gives English text, and any other
        /// value gives Japanese.
        /// </summary>
        public int intLang;

        /// <summary>
        /// Grid source shared by all handlers. Row i describes item i, Use holds "O" or "X", and
        /// Fix holds "0" or "1".
        /// </summary>
        public DataTable table;

        public Para2()
        {
            InitializeComponent();
        }

        //親ウインドウを取得する
        public void setParent(Para1 parent)
        {
            this.f1 = parent;
        }

        /// <summary>
        /// Keeps the asymptote box empty or an integer. Any text int.TryParse rejects, such as
        /// "12a" or a lone "-", wipes the whole box rather than just the last character. An empty
        /// box later makes Convert.ToInt32 in OKButton_Click throw when 3PL is chosen.
        /// </summary>
        private void InitialCBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int int_val;
            //不正な値、もしくは空の場合は空欄とする
            if (!int.TryParse(tb.Text, out int_val) || tb.Text == "")
            {
                tb.Text = "";
            }
        }

        /// <summary>
        /// Runs on load: sets the labels, builds the item table from f1, shows the first item's
        /// data status and fills the model list according to the shape of f1.dblParaG.
        /// </summary>
        private void ParaItemSel_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                textBlock1.Text = "Item Select";
                textBlock2.Text = "Status";
                AllUseButton.Content = "All Use";
                AllDisUseButton.Content = "All Not Use";
                SelUseButton.Content = "Selected Use";
                SelDisUseButton.Content = "Selected \r\nNot Use";
                ModeltextBlock.Text = "Select Model";
                InitialCtextBlock.Text = "asympote initial value = 1 /";
                ItemIDtextBlock.Text = "You can change ItemIDs using \"ItemID File\",\r\nand fix some items parameters using \"ItemFix File\".";
            }
            else
            {
                textBlock1.Text = "項目選択";
                textBlock2.Text = "Status";
                AllUseButton.Content = "全部使用";
                AllDisUseButton.Content = "全部　不使用";
                SelUseButton.Content = "選択分　使用";
                SelDisUseButton.Content = "選択分不使用";
                ModeltextBlock.Text = "モデル選択";
                InitialCtextBlock.Text = "asympote 初期値 1 /";
                ItemIDtextBlock.Text = "\"ItemID File\"を使ってItemIDの変更，\r\n\"ItemFix File\"を使って項目固定ができます。";
            }

            Topmost = true;

            // Hidden by default; it is shown below only if some category of the displayed item has
            // zero observations.
            WarntextBlock.Visibility = Visibility.Hidden;

            table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Use");
            table.Columns.Add("Parameter");
            table.Columns.Add("Fix");

            DataRow row;

            // Use starts as "O" for every item whose f1.intUseItem entry is nonzero and "X"
            // otherwise; Parameter and Fix start as estimated and unfixed.
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                row = table.NewRow();

                row["ID"] = f1.strItemID[i];
                if (f1.intUseItem[i] == 0)
                {
                    row["Use"] = "X";
                }
                else
                {
                    row["Use"] = "O";
                }
                row["Parameter"] = "estimate";
                row["Fix"] = "0";

                table.Rows.Add(row);
            }

            // Blocking new rows keeps the row count equal to f1.intAllItemNum, which every
            // index-based handler relies on.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.DataContext = table;

            // Status text for item 0, laid out as in dataGrid_SelectedCellsChanged: for each
            // group, one line per category with its label, raw count and share of f1.intSubNum.
            this.DataStatusBox.Text = f1.strItemID[0] + "\r\n\r\n";
            this.DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";
            for (int i = 0; i < f1.intGroupNum; i++)
            {
                this.DataStatusBox.Text += "Group " + (i + 1).ToString() + "\r\n";
                for (int j = 0; j < f1.intRawFreqgjc[i][0].Length; j++)
                {
                    // Category labels start at 0 when f1.intCheck01Start is 0, and at 1 otherwise.
                    if(f1.intCheck01Start == 0)
                    {
                        this.DataStatusBox.Text += "    " + j.ToString().PadRight(6);
                    }
                    else
                    {
                        this.DataStatusBox.Text += "    " + (j + 1).ToString().PadRight(6);
                    }
                    this.DataStatusBox.Text += f1.intRawFreqgjc[i][0][j].ToString().PadLeft(10);
                    // Example: 25 observations with f1.intSubNum of 200 print as 12.50%.
                    this.DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[i][0][j]) / Convert.ToDouble(f1.intSubNum)).ToString("0.00%").PadLeft(10) + "\r\n";
                    if (f1.intRawFreqgjc[i][0][j] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }
                }
                this.DataStatusBox.Text += "\r\n";
            }
            this.DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[0][0].ToString().PadLeft(10) + "\r\n";
            this.DataStatusBox.Text += "\r\n";

            // booTemp stays true only if no item's dblParaG array has more than one element. True
            // picks the 1PL/2PL/3PL list with 2PL preselected; false picks the GRM/GRMA/NRM list
            // with GRM preselected.
            Boolean booTemp = true;
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                if (f1.dblParaG[i].Length > 1)
                {
                    booTemp = false;
                }
            }

            this.ModelComboBox.Items.Clear();
            if (booTemp == true)
            {
                this.ModelComboBox.Items.Add("1 Parameter Logistic Model");
                this.ModelComboBox.Items.Add("2 Parameter Logistic Model");
                this.ModelComboBox.Items.Add("3 Parameter Logistic Model");
                this.ModelComboBox.SelectedIndex = 1;
            }
            else
            {
                this.ModelComboBox.Items.Add("Graded Response Model");
                this.ModelComboBox.Items.Add("GRM (common a parameter)");
                this.ModelComboBox.Items.Add("Nominal Response Model");
                this.ModelComboBox.SelectedIndex = 0;
            }
            // Neither preselected model is 3PL, so the asymptote controls start hidden.
            InitialCtextBlock.Visibility = Visibility.Hidden;
            InitialCBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copies the table's IDs and Use flags into f1, maps the model text to a short code in
        /// f1.strModel, and for 3PL stores the asymptote box as f1.NALT. On any exception an error
        /// box appears, but the window still closes and values already written to f1 stay.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < f1.intAllItemNum; i++)
                {
                    f1.strItemID[i] = table.Rows[i]["ID"].ToString() ;
                    // Only "O" counts as used; any other value becomes 0.
                    if (table.Rows[i]["Use"].ToString() == "O")
                    {
                        f1.intUseItem[i] = 1;
                    }
                    else
                    {
                        f1.intUseItem[i] = 0;
                    }
                }
                //モデル設定
                if (ModelComboBox.Text == "1 Parameter Logistic Model")
                {
                    // A combo text that matches none of the six entries leaves f1.strModel
                    // unchanged.
                    f1.strModel = "1PL";
                }
                else if (ModelComboBox.Text == "2 Parameter Logistic Model")
                {
                    f1.strModel = "2PL";
                }
                else if (ModelComboBox.Text == "3 Parameter Logistic Model")
                {
                    f1.strModel = "3PL";
                }
                else if (ModelComboBox.Text == "Graded Response Model")//GRM
                {
                    f1.strModel = "GRM";
                }
                else if (ModelComboBox.Text == "GRM (common a parameter)")//GRMA
                {
                    f1.strModel = "GRMA";
                }
                else if (ModelComboBox.Text == "Nominal Response Model")//NRM
                {
                    f1.strModel = "NRM";
                }

                //初期値設定
                if (ModelComboBox.Text == "3 Parameter Logistic Model")
                {
                    // An empty or non-integer box throws here and goes to the catch.
                    f1.NALT = Convert.ToInt32(InitialCBox.Text);
                }

                Owner.Show();
                this.Close();
            }
            catch
            {
                MessageBox.Show(this, "Error!");
                Owner.Show();
                this.Close();
            }
        }

        //全部使用
        private void AllUseButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks an item used only if at least one group has a positive count in some category
            // for it. An item with zero counts everywhere is set to "X" even by All Use.
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                table.Rows[i]["Use"] = "X";
                for (int group = 0; group < f1.intGroupNum; group++)
                {
                    for (int category = 0; category < f1.intRawFreqgjc[group][i].Length; category++)
                    {
                        if (f1.intRawFreqgjc[group][i][category] > 0)
                        {
                            table.Rows[i]["Use"] = "O";
                        }
                    }
                }
            }
            dataGrid.DataContext = table;
        }

        //全部不使用
        private void AllDisUseButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                table.Rows[i]["Use"] = "X";
            }
            dataGrid.DataContext = table;
        }

        //選択分使用
        private void SelUseButton_Click(object sender, RoutedEventArgs e)
        {
            // The position of each selected grid item in dataGrid.Items is taken as its row index
            // in table and item index in f1.
            var index = dataGrid.SelectedItems.OfType<object>()
                .Select(i => dataGrid.Items.IndexOf(i)).ToArray();

            foreach (int i in index)
            {
                // Same rule as All Use: a selected item becomes "O" only if it has a positive
                // count in some group and category.
                table.Rows[i]["Use"] = "X";
                for (int group = 0; group < f1.intGroupNum; group++)
                {
                    for (int category = 0; category < f1.intRawFreqgjc[group][i].Length; category++)
                    {
                        if (f1.intRawFreqgjc[group][i][category] > 0)
                        {
                            table.Rows[i]["Use"] = "O";
                        }
                    }
                }
            }

            dataGrid.DataContext = table;
        }

        //選択分不使用
        private void SelDisUseButton_Click(object sender, RoutedEventArgs e)
        {
            // Selected rows are found by position, as in SelUseButton_Click, and are
            // unconditionally set to "X".
            var index = dataGrid.SelectedItems.OfType<object>()
                .Select(i => dataGrid.Items.IndexOf(i)).ToArray();

            foreach (int i in index)
            {
                table.Rows[i]["Use"] = "X";
            }

            dataGrid.DataContext = table;
        }

        /// <summary>
        /// Toggles the clicked row's Use flag. "X" becomes "O" only when the item has a positive
        /// count in some group and category, while "O" always becomes "X"; column index 1 is the
        /// Use column.
        /// </summary>
        private void dataGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int selectedRowIndex = dataGrid.Items.IndexOf(dataGrid.SelectedItem);

            if (selectedRowIndex >= 0)
            {
                if (table.Rows[selectedRowIndex]["Use"].ToString() == "X")
                {
                    for (int group = 0; group < f1.intGroupNum; group++)
                    {
                        for (int category = 0; category < f1.intRawFreqgjc[group][selectedRowIndex].Length; category++)
                        {
                            if (f1.intRawFreqgjc[group][selectedRowIndex][category] > 0)
                            {
                                table.Rows[selectedRowIndex]["Use"] = "O";
                            }
                        }
                    }
                }
                else
                {
                    table.Rows[selectedRowIndex][1] = "X";
                }

                dataGrid.DataContext = table;
            }
        }

        /// <summary>
        /// Rebuilds the status text for the selected item. The warning is reset first, so it
        /// reflects only this item's zero-count categories. Nothing is rebuilt when no row is
        /// selected, which gives an index of -1.
        /// </summary>
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            int selectedRowIndex = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            WarntextBlock.Visibility = Visibility.Hidden;
            if (selectedRowIndex < 0)
            {
                return;
            }

            //選択項目表示
            this.DataStatusBox.Text = f1.strItemID[selectedRowIndex] + "\r\n\r\n";
            this.DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";
            for (int i = 0; i < f1.intGroupNum; i++)
            {
                this.DataStatusBox.Text += "Group " + (i + 1).ToString() + "\r\n";
                for (int j = 0; j < f1.intRawFreqgjc[i][selectedRowIndex].Length; j++)
                {
                    if (f1.intCheck01Start == 0)
                    {
                        this.DataStatusBox.Text += "    " + j.ToString().PadRight(6);
                    }
                    else
                    {
                        this.DataStatusBox.Text += "    " + (j+1).ToString().PadRight(6);
                    }
                    this.DataStatusBox.Text += f1.intRawFreqgjc[i][selectedRowIndex][j].ToString().PadLeft(10);
                    this.DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[i][selectedRowIndex][j]) / Convert.ToDouble(f1.intSubNum)).ToString("0.00%").PadLeft(10) + "\r\n";
                    if (f1.intRawFreqgjc[i][selectedRowIndex][j] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }
                }
                this.DataStatusBox.Text += "\r\n";
            }
            // The omitted count comes from group 0 only.
            this.DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[0][selectedRowIndex].ToString().PadLeft(10) + "\r\n";
            this.DataStatusBox.Text += "\r\n";
        }

        //ドラッグ　ドロップ
        private void dataGrid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Accepts only file drops. Marking the event handled stops the grid's own drag logic
            // from resetting Effects.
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
        /// Reads the dropped file as Shift-JIS comma-separated lines, with line n describing item
        /// n. Field 0 renames the item, field 1 names its model, and fields from 2 on are
        /// parameters. A line whose parameters all parse fixes the item (Fix "1", f1.booFix true)
        /// and stores them in f1; otherwise the item reverts to estimate.
        /// </summary>
        private void dataGrid_Drop(object sender, DragEventArgs e)
        {
            //ファイルのパスを取得
            string fileName = "";
            int intLineCount = 0;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // When several files are dropped, only the last path is kept.
                foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    fileName = path;
                }
            }
            //ファイルの読み込み
            try
            {
                if (File.Exists(fileName))
                {
                    using (System.IO.StreamReader r = new System.IO.StreamReader(fileName,
                        Encoding.GetEncoding("Shift-JIS")))
                    {
                        string strBuffer = "";
                        int i = 0;

                        double dblTemp = 0;

                        while ((strBuffer = r.ReadLine()) != null)
                        {
                            string[] strTemp = strBuffer.Split(',');

                            // An empty first field keeps the current ID. A new ID goes to f1 at
                            // once, not at OK.
                            if (strTemp[0] != "")
                            {
                                table.Rows[i]["ID"] = strTemp[0];
                                f1.strItemID[i] = strTemp[0];
                            }

                            // Display text only. Each value after the model field is formatted to
                            // two decimals in width 5, and unparsable ones show as 0.00. Example:
                            // "Q1,2PL,1.2,-0.5,0" gives " 1.20,-0.50, 0.00".
                            if (strTemp.Length > 2)
                            {
                                string strTemp2 = "";
                                for (int j = 0; j < strTemp.Length - 2; j++)
                                {
                                    double.TryParse(strTemp[j + 2], out dblTemp);
                                    strTemp2 = strTemp2 + String.Format(",{0,5:f2}", dblTemp);
                                }
                                strTemp2 = strTemp2.TrimStart(',');
                                table.Rows[i]["Parameter"] = strTemp2;
                            }


                            // booTemp marks a line that cannot be fixed: it has fewer than three
                            // fields, or some value from field 2 on does not parse as a number.
                            Boolean booTemp = false;
                            double dblValue;
                            if (strTemp.Length == 0 || strTemp.Length == 1 || strTemp.Length == 2)
                            {
                                booTemp = true;
                            }
                            else
                            {
                                for (int j = 2; j < strTemp.Length; j++)
                                {
                                    if (double.TryParse(strTemp[j], out dblValue) == false)
                                    {
                                        booTemp = true;
                                    }
                                }
                            }

                            if (booTemp == true)
                            {
                                table.Rows[i]["Parameter"] = "estimate";
                                table.Rows[i]["Fix"] = "0";
                                f1.booFix[i] = false;
                            }
                            else
                            {
                                if (strTemp[1].Trim() == "1PL" || strTemp[1].Trim() == "2PL" || strTemp[1].Trim() == "3PL")
                                {
                                    // When f1.booD1702 is set, each a value read is multiplied by
                                    // 1.702 before storage, here and in the other model branches.
                                    if (f1.booD1702 == false)
                                    {
                                        f1.dblParaA[i][0] = Convert.ToDouble(strTemp[2]);
                                    }
                                    else
                                    {
                                        f1.dblParaA[i][0] = Convert.ToDouble(strTemp[2]) * 1.702;
                                    }
                                    f1.dblParaB[i][0] = Convert.ToDouble(strTemp[3]);
                                    // c is read from field 4 for all three logistic models, so
                                    // such lines need at least five fields.
                                    f1.dblParaC[i] = Convert.ToDouble(strTemp[4]);
                                }
                                else if (strTemp[1].Trim() == "GRM" || strTemp[1].Trim() == "GRMA")
                                {
                                    if (f1.booD1702 == false)
                                    {
                                        f1.dblParaA[i][0] = Convert.ToDouble(strTemp[2]);
                                    }
                                    else
                                    {
                                        f1.dblParaA[i][0] = Convert.ToDouble(strTemp[2]) * 1.702;
                                    }
                                    // The number of b values read equals the item's existing
                                    // dblParaB length, so the line must carry that many thresholds
                                    // after a.
                                    for (int k = 0; k < f1.dblParaB[i].Length; k++)
                                    {
                                        f1.dblParaB[i][k] = Convert.ToDouble(strTemp[3 + k]);
                                    }
                                }
                                else if (strTemp[1].Trim() == "NRM")
                                {
                                    // The fields after the model are split in half: the first half
                                    // are a values and the second half g values. The item's six
                                    // arrays are reallocated to that size.
                                    int intTemp = (strTemp.Length - 2) / 2;

                                    f1.dblParaA[i] = new double[intTemp];
                                    f1.dblParaASE[i] = new double[intTemp];
                                    f1.dblParaB[i] = new double[intTemp];
                                    f1.dblParaBSE[i] = new double[intTemp];
                                    f1.dblParaG[i] = new double[intTemp];
                                    f1.dblParaGSE[i] = new double[intTemp];

                                    for (int k = 0; k < intTemp; k++)
                                    {
                                        if (f1.booD1702 == false)
                                        {
                                            f1.dblParaA[i][k] = Convert.ToDouble(strTemp[k + 2]);
                                        }
                                        else
                                        {
                                            f1.dblParaA[i][k] = Convert.ToDouble(strTemp[k + 2]) * 1.702;
                                        }
                                        f1.dblParaG[i][k] = Convert.ToDouble(strTemp[k + 2 + intTemp]);
                                    }
                                    // Each value is shifted by the first one, which is zeroed last
                                    // because this loop still needs it. Example:
                                    // "I,NRM,0.5,1.0,1.5,0,0.2,0.4" gives a = 0, 0.5, 1.0 and g =
                                    // 0, 0.2, 0.4.
                                    for (int k = 1; k < f1.dblParaA[i].Length; k++)
                                    {
                                        f1.dblParaA[i][k] = f1.dblParaA[i][k] - f1.dblParaA[i][0];
                                        f1.dblParaG[i][k] = f1.dblParaG[i][k] - f1.dblParaG[i][0];
                                    }
                                    f1.dblParaA[i][0] = f1.dblParaA[i][0] - f1.dblParaA[i][0];
                                    f1.dblParaG[i][0] = f1.dblParaG[i][0] - f1.dblParaG[i][0];
                                }
                                // Reached for any model name, including one that matches no
                                // branch; in that case nothing is stored, but the item is still
                                // marked fixed.
                                table.Rows[i]["Fix"] = "1";
                                f1.booFix[i] = true;

                            }
                            // Lines map to rows in order. A line beyond the last row makes
                            // table.Rows[i] throw, which the catch reports.
                            i++;
                            intLineCount++;
                        }
                    }
                    dataGrid.DataContext = table;
                }
                else
                {
                    MessageBox.Show(this, "No itemID File !");
                }
            }
            catch
            {
                // intLineCount counts completed lines, so adding 1 gives the 1-based number of the
                // failing line. Changes from earlier lines stay applied.
                MessageBox.Show(this, "Fail to ItemID File !" + "\r\n" + "Line " + (intLineCount + 1).ToString());
            }
        }
        /// <summary>
        /// Shows the asymptote controls only while 3PL is selected, matching the NALT read in
        /// OKButton_Click.
        /// </summary>
        private void ModelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ModelComboBox.SelectedValue.ToString() == "3 Parameter Logistic Model")
            {
                InitialCBox.Visibility = Visibility.Visible;
                InitialCtextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                InitialCBox.Visibility = Visibility.Hidden;
                InitialCtextBlock.Visibility = Visibility.Hidden;
            }
        }
    }
}
