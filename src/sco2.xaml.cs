using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Data;

namespace EasyEstimation
{
    /// <summary>
    /// Sco2.xaml の相互作用ロジック
    /// </summary>
    public partial class Sco2 : Window
    {
        Sco1 f1;
        public int intLang;
        public DataTable table;
        public int intAllItemNum;

        public Sco2()
        {
            InitializeComponent();
        }

        public void setParent(Sco1 parent)
        {
            this.f1 = parent;
        }

        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            Owner.Show();
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                textBlock1.Text = "Item Select";
                textBlock2.Text = "Status";
                DataEditNowButton.Content = "Now dilplayed \r\nitem only";
                DataEditSelectedButton.Content = "All selected \r\nitems";
                SaveButton.Content = "Save Data";
                EndButton.Content = "End";
                HelpBorder.ToolTip = "Example\r\nFrom[12345] To[1122X]\r\nData{12} -> 1, Data{34} -> 2, Data{5} -> Omit";
            }
            else
            {
                textBlock1.Text = "項目選択";
                textBlock2.Text = "Status";
                DataEditNowButton.Content = "現在選択項目";
                DataEditSelectedButton.Content = "選択全項目";
                SaveButton.Content = "データ保存";
                EndButton.Content = "終了";
                HelpBorder.ToolTip = "Example\r\nFrom[12345] To[1122X]\r\nData{ 12} -> 1, Data{ 34} -> 2, Data{ 5} -> Omit";
            }
            this.Topmost = true;
            Combo01Box.Text = f1.Combo01Box.Text;
            WarntextBlock.Visibility = Visibility.Hidden;
            SavedTextBlock.Visibility = Visibility.Hidden;

            //ItemID
            table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Check");
            DataRow row;

            for (int c = 0; c < f1.intAllItemNum; c++)
            {
                row = table.NewRow();
                row["ID"] = f1.strItemID[c];
                if (f1.intUseItem[c] == 0) {

                    row["Check"] = "X";

                }
                else
                {
                    row["Check"] = "O";
                }

                table.Rows.Add(row);
            }

            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.DataContext = table;

            //initial status
            DataStatusBox.Text = f1.strItemID[0] + "\r\n\r\n";

            DataStatusBox.Text += " " + "RawData" + "   " + "Obs." + "     " + "Pct." + "\r\n";

             for (int c = 0; c < f1.intGroupNum; c++)
            {

                DataStatusBox.Text += "Group" + " " + (c + 1).ToString() + "\r\n";
                   DataStatusBox.Text += " " + "RawData" + "   " + "Obs." + "     " + "Pct." + "\r\n";
                 for (int d1 = 0; d1 < f1.intRawFreqgjc[c][0].Length; d1++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + d1.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += " " + " " + " " + " " +  (d1 + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[c][0][d1].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[0,c] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[c][0][d1]) / Convert.ToDouble(f1.intGroupSubNum[0,c])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }
                    if (f1.intRawFreqgjc[c][0][d1] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }

                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[c][0].ToString().PadLeft(10) + "\r\n";

                DataStatusBox.Text += "\r\n";

                dataGrid.DataContext = table;
            }
        }

        private void dataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            WarntextBlock.Visibility = Visibility.Hidden;

            int selected_row1 = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (selected_row1 < 0)
            {
                return;
            }

            DataStatusBox.Text = f1.strItemID[selected_row1] + "\r\n\r\n";


            for (int c = 0; c < f1.intGroupNum; c++)
            {
                DataStatusBox.Text += "Group" + " " + (c + 1).ToString() + "\r\n";
                DataStatusBox.Text += " " + "RawData" + "   " + "Obs." + "     " + "Pct." + "\r\n";
                for (int d1 = 0; d1 < f1.intRawFreqgjc[c][selected_row1].Length; d1++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + d1.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + (d1 + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[c][selected_row1][d1].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selected_row1,c] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[c][selected_row1][d1]) / Convert.ToDouble(f1.intGroupSubNum[selected_row1,c])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }
                    if (f1.intRawFreqgjc[c][selected_row1][d1] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }
                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[c][selected_row1].ToString().PadLeft(10) + "\r\n";

                DataStatusBox.Text += "\r\n";

                dataGrid.DataContext = table;
            }
        }

        //ドラッグしているオブジェクトがドロップ操作を実行できる場所上に最初にあるときに発生するイベント
        private void dataGrid_PreviewDragOver(object sender, DragEventArgs e)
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

        //ドロップされた場合に発生するイベント
        private void dataGrid_Drop(object sender, DragEventArgs e)
        {

            string InFilePath = "";
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string filename in filenames)
                {
                    InFilePath = filename;
                }
            }

            try
            {
                if (File.Exists(InFilePath))
                {
                    using (StreamReader r = new StreamReader(InFilePath, Encoding.GetEncoding("Shift-JIS")))
                    {
                        string St = "";
                        for (int n = 0; n < f1.intAllItemNum; n++)
                        {
                            if (r.Peek() == -1)
                            {
                                break;
                            }
                            St = r.ReadLine();
                            if (St != "")
                            {
                                f1.strItemID[n] = St;
                                table.Rows[n]["ID"] = f1.strItemID[n];
                            }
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
                MessageBox.Show(this, "Fail to ItemID File !");
            }
            return;
        }

        private void DataEditNowButton_Click(object sender, RoutedEventArgs e)
        {

            int selected_row5 = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            int[,] intOldData = (int[,])f1.intData.Clone();

            try
            {

                for (int s23 = 0; s23 < f1.intSubNum; s23++)
                {
                    if (f1.intCheck01Start == 0)
                    {
                        if (DataEditFromBox.Text.Contains(f1.intData[s23, selected_row5].ToString()))
                        {

                            if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, selected_row5].ToString()), 1) == "X" ||
                                DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, selected_row5].ToString()), 1) == "x")
                            {
                                f1.intData[s23, selected_row5] = 999;

                            }
                            else
                            {
                                f1.intData[s23, selected_row5] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, selected_row5].ToString()), 1));
                            }
                        }
                    }
                    else
                    {
                        if (DataEditFromBox.Text.Contains((f1.intData[s23, selected_row5] + 1).ToString()))
                        {

                            if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, selected_row5] + 1).ToString()), 1) == "X" ||
                                DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, selected_row5] + 1).ToString()), 1) == "x")
                            {
                                f1.intData[s23, selected_row5] = 999;

                            }
                            else
                            {
                                f1.intData[s23, selected_row5] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, selected_row5] + 1).ToString()), 1)) - 1;

                            }
                        }
                    }
                }
            }
            catch
            {
                f1.intData = intOldData;
                MessageBox.Show(this, "Fail to Data Edit !");
                return;
            }

            f1.CalcFreq(selected_row5);

            DataStatusBox.Text = f1.strItemID[selected_row5] + "\r\n\r\n";


            for (int c = 0; c < f1.intGroupNum; c++)
            {
                DataStatusBox.Text += "Group" + " " + (c + 1).ToString() + "\r\n";
                DataStatusBox.Text += " " + "RawData" + "   " + "Obs." + "     " + "Pct." + "\r\n";

                for (int d1 = 0; d1 < f1.intRawFreqgjc[c][selected_row5].Length; d1++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + d1.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + (d1 + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[c][selected_row5][d1].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selected_row5,c] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[c][selected_row5][d1]) / Convert.ToDouble(f1.intGroupSubNum[selected_row5,c])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }   
                
                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[c][selected_row5].ToString().PadLeft(10) + "\r\n";
                DataStatusBox.Text += "\r\n";

                f1.intUseItem[selected_row5] = 1;
                table.Rows[selected_row5]["Check"] = "O";

                for (int i = 0; i < f1.intRawFreqgjc[0][selected_row5].Length; i++)
                {
                    if (f1.intRawFreqgjc[0][selected_row5][i] == 0)
                    {
                        f1.intUseItem[selected_row5] = 0;
                        table.Rows[selected_row5]["Check"] = "X";
                    }
                }
                dataGrid.DataContext = table;

            }

        }

        private void DataEditSelectedButton_Click(object sender, RoutedEventArgs e)
        {

            int[] selected_row5 = dataGrid.SelectedItems
            .OfType<object>()
            .Select(i => dataGrid.Items.IndexOf(i))
            .ToArray();
            int[,] intOldData = (int[,])f1.intData.Clone();

            try
            {
                for (int s23 = 0; s23 < f1.intSubNum; s23++)
                {
                    foreach (int SRow in selected_row5)
                    {

                        if (f1.intCheck01Start == 0)
                        {
                            if (DataEditFromBox.Text.Contains(f1.intData[s23, SRow].ToString()))
                            {


                                if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, SRow].ToString()), 1) == "X" ||
                                    DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, SRow].ToString()), 1) == "x")
                                {
                                    f1.intData[s23, SRow] = 999;

                                }
                                else
                                {
                                    f1.intData[s23, SRow] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[s23, SRow].ToString()), 1));
                                }
                            }
                        }
                        else
                        {
                            if (DataEditFromBox.Text.Contains((f1.intData[s23, SRow] + 1).ToString()))
                            {


                                if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, SRow] + 1).ToString()), 1) == "X" ||
                                    DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, SRow] + 1).ToString()), 1) == "x")
                                {
                                    f1.intData[s23, SRow] = 999;

                                }
                                else
                                {
                                    f1.intData[s23, SRow] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[s23, SRow] + 1).ToString()), 1)) - 1;

                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                f1.intData = intOldData;
                MessageBox.Show(this, "Fail to Data Edit !");
                return;
            }

            foreach (int SRow in selected_row5)
            {
                f1.CalcFreq(SRow);
                table.Rows[SRow]["Check"] = f1.intUseItem[SRow] == 0 ? "X" : "O";
            }

            int selected_row8 = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (selected_row8 < 0)
            {
                return;
            }

            DataStatusBox.Text = f1.strItemID[selected_row8] + "\r\n\r\n";

            for (int group = 0; group < f1.intGroupNum; group++)
            {

                DataStatusBox.Text += "Group" + " " + (group + 1).ToString() + "\r\n";
                DataStatusBox.Text += " " + "RawData" + "   " + "Obs." + "     " + "Freq." + "\r\n";

                for (int Fi = 0; Fi < f1.intRawFreqgjc[group][selected_row8].Length; Fi++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + Fi.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += " " + " " + " " + " " + (Fi + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[group][selected_row8][Fi].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selected_row8, group] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[group][selected_row8][Fi]) / Convert.ToDouble(f1.intGroupSubNum[selected_row8,group])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }

                }
                DataStatusBox.Text += "Omit.Freq." + f1.intRawOmitFreq[group][selected_row8].ToString().PadLeft(10) + "\r\n";


                DataStatusBox.Text += "\r\n";
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                using (StreamWriter w = new StreamWriter(f1.strOutFile, false, Encoding.GetEncoding("Shift-JIS")))
                {
                    for (int s30 = 0; s30 < f1.intSubNum; s30++)
                    {
                        w.Write(f1.extData[s30]);
                        for (int s29 = 0; s29 < f1.intAllItemNum; s29++)
                        {
                            if (Combo01Box.Text == "0")
                            {
                                if (f1.intData[s30, s29] == 999)
                                {
                                    w.Write(f1.omitChar);
                                }
                                else
                                {
                                    w.Write(f1.intData[s30, s29].ToString());
                                }
                            }
                            else
                            {
                                if (f1.intData[s30, s29] == 999)
                                {
                                    w.Write(f1.omitChar);
                                }
                                else
                                {
                                    w.Write((f1.intData[s30, s29] + 1).ToString());
                                }
                            }
                        }
                        w.Write("\r\n");
                    }
                }

                int index = f1.strOutFile.LastIndexOf("\\") + 1;
                string strOutFileName = f1.strOutFile.Remove(0, index);
                MessageBox.Show(this, "File Saved ! \r\n" + strOutFileName);

                SavedTextBlock.Visibility = Visibility.Visible;
            }
            catch
            {
                MessageBox.Show(this, "Fail to Write Change Data File !");
            }
        }
    }
}
