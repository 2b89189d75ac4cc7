/*
 * Lets the user choose which items are used and rename item IDs, working through the parent OneF1
 * window's arrays. On load it builds a two-column table (ID, and Use marked "O" or "X") from f1's
 * item IDs and use flags, binds it to the grid, and lists the raw category frequencies of the
 * first item. Buttons, row clicks and a dropped text file then edit that table. OK copies the IDs
 * and flags back into f1, but a dropped ID file writes its IDs into f1 at once. setParent must be
 * called before the window loads, since every handler reads f1.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyEstimation
{
    /// <summary>
    /// OneF2.xaml の相互作用ロジック
    /// </summary>
    public partial class OneF2 : Window
    {
        /// <summary>
        /// 0 selects the English texts; any other value selects the Japanese ones.
        /// </summary>
        public int intLang = 0;
        /// <summary>
        /// One row per item in f1's order, so row i matches index i in f1.strItemID, f1.intUseItem
        /// and f1.intRawFreqgjc[0].
        /// </summary>
        public DataTable table;
        OneF1 f1;

        public OneF2()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Must be called before the window loads; every handler reads the parent's item count,
        /// IDs, use flags and frequencies through f1.
        /// </summary>
        public void setParent(OneF1 parent)
        {
            this.f1 = parent;
        }

        private void OneFItemSel_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                textBlock1.Text = "Item Select";
                textBlock2.Text = "Status";
                AllUseButton.Content = "All Use";
                AllDisUseButton.Content = "All Not Use";
                SelUseButton.Content = "Selected Use";
                SelDisUseButton.Content = "Selected \r\nNot Use";
                ItemIDtextBlock.Text = "You can change ItemIDs using \"ItemID File\".";
            }
            else
            {
                textBlock1.Text = "項目選択";
                textBlock2.Text = "Status";
                AllUseButton.Content = "全部使用";
                AllDisUseButton.Content = "全部　不使用";
                SelUseButton.Content = "選択分　使用";
                SelDisUseButton.Content = "選択分不使用";
                ItemIDtextBlock.Text = "ItemID Fileを使ってItemIDの変更ができます。";
            }

            OneFItemSel.Topmost = true;

            WarntextBlock.Visibility = Visibility.Hidden;

            // Use holds "O" or "X": an f1.intUseItem value of 0 becomes "X", and any other value
            // becomes "O".
            table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Use");
            DataRow row;

            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                row = table.NewRow();

                row["ID"] = f1.strItemID[i];
                if (f1.intUseItem[i] == 0)
                {
                    row["Use"] = "X";
                }
                else { row["Use"] = "O"; }

                table.Rows.Add(row);
            }

            // No columns are generated from the table's schema, so only the columns declared on
            // the grid itself appear.
            dataGrid.AutoGenerateColumns = false;

            dataGrid.CanUserAddRows = false;

            dataGrid.DataContext = table;

            // Starts with the first item. Each raw category line shows its label, its count and
            // its share of intSubNum; for example, 25 of 200 shows 12.50%.
            DataStatusBox.Text = f1.strItemID[0] + "\r\n\r\n";
            DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";

            for (int j = 0; j < f1.intRawFreqgjc[0][0].Length; j++)//元データの点数だけLoop
            {
                // When intCheck01Start is 0, category labels start at 0; otherwise they are
                // shifted by one to start at 1.
                if (f1.intCheck01Start == 0)
                {
                    DataStatusBox.Text += "    " + j.ToString().PadRight(6);
                }
                else
                {
                    DataStatusBox.Text += "    " + (j + 1).ToString().PadRight(6);
                }
                DataStatusBox.Text += f1.intRawFreqgjc[0][0][j].ToString().PadLeft(10);
                DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[0][0][j]) / Convert.ToDouble(f1.intSubNum)).ToString("0.00%").PadLeft(10) + "\r\n";
                // Any category with no observations shows the warning.
                if (f1.intRawFreqgjc[0][0][j] == 0)
                {
                    WarntextBlock.Visibility = Visibility.Visible;
                }
            }
            DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[0][0].ToString().PadLeft(10) + "\r\n";
            DataStatusBox.Text += "\r\n";
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the table back by position. Only a Use value of exactly "O" sets the flag to
            // 1; anything else sets 0.
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                f1.strItemID[i] = table.Rows[i]["ID"].ToString();

                if (table.Rows[i]["Use"].ToString() == "O")
                { f1.intUseItem[i] = 1; }
                else { f1.intUseItem[i] = 0; }
            }
            this.Close();
        }

        private void AllUseButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                table.Rows[i]["Use"] = "O";

                // An item with any empty category is forced back to "X", so All Use marks only
                // items whose categories all have observations.
                for (int j = 0; j < f1.intRawFreqgjc[0][i].Length; j++)//元データの点数だけLoop
                {
                    if (f1.intRawFreqgjc[0][i][j] == 0) { table.Rows[i][1] = "X"; break; }
                }
            }
            dataGrid.DataContext = table;
        }

        private void AllDisUseButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                table.Rows[i]["Use"] = "X";
            }
            dataGrid.DataContext = table;
        }

        private void SelUseButton_Click(object sender, RoutedEventArgs e)
        {
            // Each selected grid item is turned into its position in the grid, and that position
            // is used as the row index in table and in f1.intRawFreqgjc.
            foreach (var index in
        dataGrid.SelectedItems.OfType<object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[index]["Use"] = "O";

                // Same rule as All Use: a selected item with an empty category stays "X".
                for (int j = 0; j < f1.intRawFreqgjc[0][index].Length; j++)//元データの点数だけLoop
                {
                    if (f1.intRawFreqgjc[0][index][j] == 0) { table.Rows[index][1] = "X"; break; }
                }
            }
            dataGrid.DataContext = table;
        }

        private void SelDisUseButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var index in
        dataGrid.SelectedItems.OfType<object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[index]["Use"] = "X";
            }
            dataGrid.DataContext = table;
        }

        //Leftbottondown
        private void dataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the Use value of the currently selected row between "O" and "X"; nothing
            // happens when no row is selected.
            int index = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (index >= 0)
            {
                if (table.Rows[index][1].ToString() == "X")
                {
                    table.Rows[index][1] = "O";

                }
                else
                {
                    table.Rows[index][1] = "X";
                }

                // Runs after the toggle, so an item with an empty category ends as "X" whichever
                // way it was toggled.
                for (int i = 0; i < f1.intRawFreqgjc[0][index].Length; i++)//元データの点数だけLoop
                {
                    if (f1.intRawFreqgjc[0][index][i] == 0) { table.Rows[index][1] = "X"; break; }
                }

                dataGrid.DataContext = table;
            }
        }

        //　あるセルをクリックすると、クリックしたセルの場所のIndexが変更になるので、
        //それを紐づけて表を作成する
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // The warning is hidden first and shown again only if the newly selected item has an
            // empty category. With no selection, it stays hidden and the old listing remains.
            WarntextBlock.Visibility = Visibility.Hidden;
            int index = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (index < 0)
            {
                return;
            }
            // The header reads the ID from f1.strItemID, not from table.
            DataStatusBox.Text = f1.strItemID[index] + "\r\n\r\n";
            DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";

            for (int i = 0; i < f1.intRawFreqgjc[0][index].Length; i++)//元データの点数だけLoop
            {
                if (f1.intCheck01Start == 0)
                {
                    DataStatusBox.Text += "    " + i.ToString().PadRight(6);
                }
                else
                {
                    DataStatusBox.Text += "    " + (i + 1).ToString().PadRight(6);
                }
                DataStatusBox.Text += f1.intRawFreqgjc[0][index][i].ToString().PadLeft(10);
                DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[0][index][i]) / Convert.ToDouble(f1.intSubNum)).ToString("0.00%").PadLeft(10) + "\r\n";
                if (f1.intRawFreqgjc[0][index][i] == 0)
                {
                    WarntextBlock.Visibility = Visibility.Visible;
                }
            }
            DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[0][index].ToString().PadLeft(10) + "\r\n";
            DataStatusBox.Text += "\r\n";
        }

        //DragOver ファイルのドロップだけを受け入れるように設定
        private void dataGrid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only file drops get a drop effect, and marking the event handled stops further
            // handling of it.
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


        private void dataGrid_Drop(object sender, DragEventArgs e)
        {
            string dragFilename = "";
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // When several files are dropped, only the last one is kept.
                foreach (string filename in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    dragFilename = filename;
                }
            }
            try
            {
                // An empty name, from a drop without files, fails this check and shows the
                // missing-file message.
                if (File.Exists(dragFilename))
                {
                    // The file is read as Shift-JIS, one ID per line in item order.
                    using (StreamReader sr = new StreamReader(dragFilename, System.Text.Encoding.GetEncoding("Shift-JIS")))
                    {
                        string newItemID = "";
                        for (int i = 0; i < f1.intAllItemNum; i++)
                        {
                            // Stops at the end of the file, so a file with fewer lines than items
                            // leaves the remaining IDs unchanged; lines beyond the item count are
                            // never read.
                            if (sr.Peek() == -1) break;
                            newItemID = sr.ReadLine();
                            // An empty line keeps that item's current ID. A new ID goes into f1
                            // immediately, without waiting for OK, and into the table for display.
                            if (newItemID != "")
                            {
                                f1.strItemID[i] = newItemID;
                                table.Rows[i]["ID"] = f1.strItemID[i];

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
                // Any error while opening or reading ends here. IDs already replaced before the
                // error stay replaced.
                MessageBox.Show(this, "Fail to ItemID File !");
            }
        }
    }
}
