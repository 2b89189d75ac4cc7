/*
 * Provides a WPF window that lets a user inspect and recode the per-item response data held by its
 * parent Sco1 window. setParent must be called before the window loads, because Window_Loaded
 * copies item IDs and use flags from the parent into a two-column table bound to the grid, then
 * prints category counts for the first item. Selecting a row redraws those counts for that item.
 * The two edit buttons rewrite f1.intData through a From/To character mapping, call f1.CalcFreq
 * and redraw. Dropping a text file replaces item IDs line by line, and Save writes f1.intData back
 * to f1.strOutFile.
 */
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
        /// <summary>
        /// Parent window whose arrays (item IDs, data matrix, frequency tables) this window reads
        /// and edits in place; it is null until setParent is called.
        /// </summary>
        Sco1 f1;
        /// <summary>
        /// Language switch read in Window_Loaded: 0 selects the English labels, any other value the
        /// Japanese ones.
        /// </summary>
        public int intLang;
        /// <summary>
        /// Grid source with one row per item, in the same order as f1.strItemID, so a grid row
        /// index doubles as the item index into the parent's arrays.
        /// </summary>
        public DataTable table;
        public int intAllItemNum;

        public Sco2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has to run before the window loads, because Window_Loaded dereferences f1 straight away.
        /// </summary>
        public void setParent(Sco1 parent)
        {
            this.f1 = parent;
        }

        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            // Brings the owning window back before closing this one; this relies on Owner having
            // been set by whoever opened the window.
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
                // The tooltip example describes the recoding done by the edit buttons: each
                // character in From maps to the character at the same position in To, and X means
                // omit.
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
            // Copies the parent's 0/1 base choice; SaveButton_Click reads this box to decide
            // whether values are written as stored or plus one.
            Combo01Box.Text = f1.Combo01Box.Text;
            // Both notices start hidden; the warning is turned on below only if some category of
            // the displayed item has a zero count.
            WarntextBlock.Visibility = Visibility.Hidden;
            SavedTextBlock.Visibility = Visibility.Hidden;

            //ItemID
            table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Check");
            DataRow row;

            // Builds one row per item; Check shows X when f1.intUseItem is 0 and O for any other
            // value.
            for (int j = 0; j < f1.intAllItemNum; j++)
            {
                row = table.NewRow();
                row["ID"] = f1.strItemID[j];
                if (f1.intUseItem[j] == 0) {

                    row["Check"] = "X";

                }
                else
                {
                    row["Check"] = "O";
                }

                table.Rows.Add(row);
            }

            // Columns are not generated from the table, and the blank new-row line is suppressed
            // so the grid row count stays equal to the item count.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.DataContext = table;

            //initial status
            DataStatusBox.Text = f1.strItemID[0] + "\r\n\r\n";

            DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";

             // For each group, lists every category's raw count and its share of f1.intGroupSubNum
             // for that item and group, followed by the omit count.
             for (int group = 0; group < f1.intGroupNum; group++)
            {

                DataStatusBox.Text += "Group " + (group + 1).ToString() + "\r\n";
                   DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";
                 for (int category = 0; category < f1.intRawFreqgjc[group][0].Length; category++)
                {

                    // With intCheck01Start 0 the category labels read 0, 1, 2 and so on; otherwise
                    // they are shifted to 1, 2, 3 so they match the codes shown to the user.
                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += "    " + category.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += "    " + (category + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[group][0][category].ToString().PadLeft(10);
                    // A zero group size prints the count with no percentage instead of dividing by
                    // zero.
                    if (f1.intGroupSubNum[0,group] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        // Example: a count of 3 in a group of 12 gives 0.25, printed as 25.00%
                        // right-aligned in ten characters.
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[group][0][category]) / Convert.ToDouble(f1.intGroupSubNum[0,group])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }
                    // An empty category in any group reveals the warning text.
                    if (f1.intRawFreqgjc[group][0][category] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }

                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[group][0].ToString().PadLeft(10) + "\r\n";

                DataStatusBox.Text += "\r\n";

                dataGrid.DataContext = table;
            }
        }

        private void dataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Redraws the status panel for the newly selected row using the same layout as
        /// Window_Loaded.
        /// </summary>
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            // The warning is reset first so it reflects only the newly selected item.
            WarntextBlock.Visibility = Visibility.Hidden;

            // IndexOf returns -1 when nothing is selected, so the handler stops without touching
            // the parent's arrays.
            int selectedRow = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (selectedRow < 0)
            {
                return;
            }

            DataStatusBox.Text = f1.strItemID[selectedRow] + "\r\n\r\n";


            for (int group = 0; group < f1.intGroupNum; group++)
            {
                DataStatusBox.Text += "Group " + (group + 1).ToString() + "\r\n";
                DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";
                for (int category = 0; category < f1.intRawFreqgjc[group][selectedRow].Length; category++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += "    " + category.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += "    " + (category + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[group][selectedRow][category].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selectedRow,group] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[group][selectedRow][category]) / Convert.ToDouble(f1.intGroupSubNum[selectedRow,group])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }
                    if (f1.intRawFreqgjc[group][selectedRow][category] == 0)
                    {
                        WarntextBlock.Visibility = Visibility.Visible;
                    }
                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[group][selectedRow].ToString().PadLeft(10) + "\r\n";

                DataStatusBox.Text += "\r\n";

                dataGrid.DataContext = table;
            }
        }

        //ドラッグしているオブジェクトがドロップ操作を実行できる場所上に最初にあるときに発生するイベント
        private void dataGrid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only file drops get a drop effect; the event is marked handled either way so it is
            // not processed further.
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

            // An empty path means nothing usable was dropped; File.Exists then fails and the "No
            // itemID File" message is shown.
            string InFilePath = "";
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                // When several files are dropped, only the last one in the list is kept.
                foreach (string filename in filenames)
                {
                    InFilePath = filename;
                }
            }

            try
            {
                if (File.Exists(InFilePath))
                {
                    // Reads the file as Shift-JIS, one item ID per line, assigned to items in grid
                    // order.
                    using (StreamReader r = new StreamReader(InFilePath, Encoding.GetEncoding("Shift-JIS")))
                    {
                        string newItemID = "";
                        for (int n = 0; n < f1.intAllItemNum; n++)
                        {
                            // Stops early when the file has fewer lines than there are items,
                            // leaving the remaining IDs unchanged; extra lines beyond the item
                            // count are ignored.
                            if (r.Peek() == -1)
                            {
                                break;
                            }
                            newItemID = r.ReadLine();
                            // A blank line keeps the existing ID but still uses up that item's
                            // slot; for example, the lines A, blank, C rename items 0 and 2 only.
                            if (newItemID != "")
                            {
                                f1.strItemID[n] = newItemID;
                                // The grid row is updated together with the parent array so the
                                // two stay in step.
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
                // Any read error ends here; IDs already replaced before the error stay replaced.
                MessageBox.Show(this, "Fail to ItemID File !");
            }
            return;
        }

        /// <summary>
        /// Recodes the selected item's value for every subject, that is, column selectedRow in each
        /// row i of f1.intData, using the From/To boxes.
        /// </summary>
        private void DataEditNowButton_Click(object sender, RoutedEventArgs e)
        {

            // This is -1 when no row is selected; indexing f1.intData with it throws, and the
            // catch below reports the failure.
            int selectedRow = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            // A copy of the whole matrix is kept so a failure partway through can undo the values
            // already rewritten in this pass.
            int[,] intOldData = (int[,])f1.intData.Clone();

            try
            {

                for (int i = 0; i < f1.intSubNum; i++)
                {
                    // In 0-based mode the stored value is looked up in From as it is. In 1-based
                    // mode (intCheck01Start not 0) it is shifted up by one first, and the digit
                    // taken from To is shifted back down.
                    if (f1.intCheck01Start == 0)
                    {
                        if (DataEditFromBox.Text.Contains(f1.intData[i, selectedRow].ToString()))
                        {

                            // The To character at the position where the value was first found in
                            // From decides the new value; X or x marks the answer as omitted with
                            // the code 999.
                            if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, selectedRow].ToString()), 1) == "X" ||
                                DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, selectedRow].ToString()), 1) == "x")
                            {
                                f1.intData[i, selectedRow] = 999;

                            }
                            else
                            {
                                // Convert.ToInt32 throws on a non-digit character, and Substring
                                // throws if To is shorter than that position; both land in the
                                // catch.
                                f1.intData[i, selectedRow] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, selectedRow].ToString()), 1));
                            }
                        }
                    }
                    else
                    {
                        if (DataEditFromBox.Text.Contains((f1.intData[i, selectedRow] + 1).ToString()))
                        {

                            if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, selectedRow] + 1).ToString()), 1) == "X" ||
                                DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, selectedRow] + 1).ToString()), 1) == "x")
                            {
                                f1.intData[i, selectedRow] = 999;

                            }
                            else
                            {
                                // Example with the tooltip mapping From 12345, To 1122X in 1-based
                                // mode: a stored 2 is shown as 3, found at index 2, and To gives
                                // 2, so 1 is stored; a stored 4 is shown as 5, maps to X and
                                // becomes 999.
                                f1.intData[i, selectedRow] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, selectedRow] + 1).ToString()), 1)) - 1;

                            }
                        }
                    }
                }
            }
            catch
            {
                // Restores the snapshot by swapping in the cloned array, then returns before any
                // recalculation.
                f1.intData = intOldData;
                MessageBox.Show(this, "Fail to Data Edit !");
                return;
            }

            // Asks the parent to process this item before the counts below are read from
            // f1.intRawFreqgjc.
            f1.CalcFreq(selectedRow);

            DataStatusBox.Text = f1.strItemID[selectedRow] + "\r\n\r\n";


            for (int group = 0; group < f1.intGroupNum; group++)
            {
                DataStatusBox.Text += "Group " + (group + 1).ToString() + "\r\n";
                DataStatusBox.Text += " RawData   Obs.     Pct.\r\n";

                for (int category = 0; category < f1.intRawFreqgjc[group][selectedRow].Length; category++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += "    " + category.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += "    " + (category + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[group][selectedRow][category].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selectedRow,group] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[group][selectedRow][category]) / Convert.ToDouble(f1.intGroupSubNum[selectedRow,group])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }   
                
                }
                DataStatusBox.Text += "Omit Freq." + f1.intRawOmitFreq[group][selectedRow].ToString().PadLeft(10) + "\r\n";
                DataStatusBox.Text += "\r\n";

                // Sets the use flag to 1, then clears it if any category of group 0 is empty; this
                // runs on every group pass but always inspects group 0.
                f1.intUseItem[selectedRow] = 1;
                table.Rows[selectedRow]["Check"] = "O";

                for (int i = 0; i < f1.intRawFreqgjc[0][selectedRow].Length; i++)
                {
                    if (f1.intRawFreqgjc[0][selectedRow][i] == 0)
                    {
                        f1.intUseItem[selectedRow] = 0;
                        table.Rows[selectedRow]["Check"] = "X";
                    }
                }
                dataGrid.DataContext = table;

            }

        }

        /// <summary>
        /// Applies the same From/To recoding as DataEditNowButton_Click to every selected row, then
        /// processes each one and redraws the status for the current item.
        /// </summary>
        private void DataEditSelectedButton_Click(object sender, RoutedEventArgs e)
        {

            // Turns the selected row objects into their indices, which match item indices in the
            // parent's arrays.
            int[] selectedRows = dataGrid.SelectedItems
            .OfType<object>()
            .Select(i => dataGrid.Items.IndexOf(i))
            .ToArray();
            // Snapshot for rollback, as in DataEditNowButton_Click; one failure undoes the edits
            // for all selected items.
            int[,] intOldData = (int[,])f1.intData.Clone();

            try
            {
                // Loops over subjects on the outside and selected items on the inside; each cell
                // is visited once, so the order does not change the result.
                for (int i = 0; i < f1.intSubNum; i++)
                {
                    foreach (int item in selectedRows)
                    {

                        if (f1.intCheck01Start == 0)
                        {
                            if (DataEditFromBox.Text.Contains(f1.intData[i, item].ToString()))
                            {


                                if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, item].ToString()), 1) == "X" ||
                                    DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, item].ToString()), 1) == "x")
                                {
                                    f1.intData[i, item] = 999;

                                }
                                else
                                {
                                    f1.intData[i, item] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf(f1.intData[i, item].ToString()), 1));
                                }
                            }
                        }
                        else
                        {
                            if (DataEditFromBox.Text.Contains((f1.intData[i, item] + 1).ToString()))
                            {


                                if (DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, item] + 1).ToString()), 1) == "X" ||
                                    DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, item] + 1).ToString()), 1) == "x")
                                {
                                    f1.intData[i, item] = 999;

                                }
                                else
                                {
                                    f1.intData[i, item] = Convert.ToInt32(DataEditToBox.Text.Substring(DataEditFromBox.Text.IndexOf((f1.intData[i, item] + 1).ToString()), 1)) - 1;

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

            // CalcFreq and the O/X mark run only after every edit has succeeded; the mark is read
            // from f1.intUseItem as it stands after CalcFreq.
            foreach (int item in selectedRows)
            {
                f1.CalcFreq(item);
                table.Rows[item]["Check"] = f1.intUseItem[item] == 0 ? "X" : "O";
            }

            // The status panel shows only the current item (SelectedItem), not every selected one;
            // with no current item it keeps its previous text.
            int selectedRow = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (selectedRow < 0)
            {
                return;
            }

            DataStatusBox.Text = f1.strItemID[selectedRow] + "\r\n\r\n";

            for (int group = 0; group < f1.intGroupNum; group++)
            {

                DataStatusBox.Text += "Group " + (group + 1).ToString() + "\r\n";
                DataStatusBox.Text += " RawData   Obs.     Freq.\r\n";

                for (int category = 0; category < f1.intRawFreqgjc[group][selectedRow].Length; category++)
                {

                    if (f1.intCheck01Start == 0)
                    {
                        DataStatusBox.Text += "    " + category.ToString().PadRight(6);
                    }
                    else
                    {
                        DataStatusBox.Text += "    " + (category + 1).ToString().PadRight(6);
                    }
                    DataStatusBox.Text += f1.intRawFreqgjc[group][selectedRow][category].ToString().PadLeft(10);
                    if (f1.intGroupSubNum[selectedRow, group] == 0)
                    {
                        DataStatusBox.Text += "\r\n";
                    }
                    else
                    {
                        DataStatusBox.Text += (Convert.ToDouble(f1.intRawFreqgjc[group][selectedRow][category]) / Convert.ToDouble(f1.intGroupSubNum[selectedRow,group])).ToString("0.00%").PadLeft(10) + "\r\n";
                    }

                }
                DataStatusBox.Text += "Omit.Freq." + f1.intRawOmitFreq[group][selectedRow].ToString().PadLeft(10) + "\r\n";


                DataStatusBox.Text += "\r\n";
            }
        }

        /// <summary>
        /// Overwrites f1.strOutFile (append is false) with one Shift-JIS line per subject.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                using (StreamWriter w = new StreamWriter(f1.strOutFile, false, Encoding.GetEncoding("Shift-JIS")))
                {
                    for (int i = 0; i < f1.intSubNum; i++)
                    {
                        // Each line starts with the subject's f1.extData text, followed by the
                        // item values written back to back with no separator.
                        w.Write(f1.extData[i]);
                        for (int j = 0; j < f1.intAllItemNum; j++)
                        {
                            // Combo01Box set to "0" writes stored values as they are; any other
                            // choice writes the value plus one, so a stored 0 becomes 1.
                            if (Combo01Box.Text == "0")
                            {
                                // 999, the omit code set by the edit buttons, is written as
                                // f1.omitChar in either mode.
                                if (f1.intData[i, j] == 999)
                                {
                                    w.Write(f1.omitChar);
                                }
                                else
                                {
                                    w.Write(f1.intData[i, j].ToString());
                                }
                            }
                            else
                            {
                                if (f1.intData[i, j] == 999)
                                {
                                    w.Write(f1.omitChar);
                                }
                                else
                                {
                                    w.Write((f1.intData[i, j] + 1).ToString());
                                }
                            }
                        }
                        w.Write("\r\n");
                    }
                }

                // Takes the text after the last backslash as the file name for the message; with
                // no backslash LastIndexOf gives -1, index becomes 0 and the full path is shown.
                int index = f1.strOutFile.LastIndexOf("\\") + 1;
                string strOutFileName = f1.strOutFile.Remove(0, index);
                MessageBox.Show(this, "File Saved ! \r\n" + strOutFileName);

                // Shown only after a successful write; a failure goes to the catch and leaves it
                // hidden.
                SavedTextBlock.Visibility = Visibility.Visible;
            }
            catch
            {
                // Any error opening or writing the file lands here.
                MessageBox.Show(this, "Fail to Write Change Data File !");
            }
        }
    }
}
