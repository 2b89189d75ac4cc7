/*
 * Shows a dialog for choosing which items the parent Theta1 window uses. On load it copies the
 * parent's item IDs, use flags, models and parameters into a DataTable bound to the grid, with O
 * or X in the Use column. The buttons and clicks on a row edit only that table. OKButton_Click
 * writes the IDs and use flags back into the parent's arrays, shows the Owner again and closes the
 * dialog. setParent must be called before the window loads, since every handler reads the parent's
 * arrays.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;

using Microsoft.Win32;

namespace EasyEstimation
{
    /// <summary>
    /// Theta2.xaml の相互作用ロジック
    /// </summary>
    public partial class Theta2 : Window
    {
        private Theta1 f1 = null;

        public int intLang = 0;

        /// <summary>
        /// Holds one row per item in the parent's order, so a row index is also the index into the
        /// parent's arrays.
        /// </summary>
        public DataTable table;

        public Theta2()
        {
            InitializeComponent();
        }

        public void setParent(Theta1 parent)
        {
            this.f1 = parent;
        }

        /// <summary>
        /// Builds the table from the parent's state; an item flagged 0 in intUseItem shows as X,
        /// and any other value shows as O.
        /// </summary>
        private void ThetaSelItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (intLang == 0)
            {
                textBlock1.Text = "Item Select";
                AllUseButton.Content = "All Use";
                AllDisUseButton.Content = "All Not Use";
                SelUseButton.Content = "Selected Use";
                SelDisUseButton.Content = "Selected \r\nNot Use";
            }
            else
            {
                textBlock1.Text = "項目選択";
                AllUseButton.Content = "全部使用";
                AllDisUseButton.Content = "全部　不使用";
                SelUseButton.Content = "選択分　使用";
                SelDisUseButton.Content = "選択分不使用";
            }
            this.Topmost = true;
            table = new DataTable();

            table.Columns.Add("ID");
            table.Columns.Add("Use");
            table.Columns.Add("Model");
            table.Columns.Add("Parameter");

            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                var newRow = table.NewRow();
                newRow["ID"] = f1.strItemID[i];

                if (f1.intUseItem[i] == 0)
                {
                    newRow["Use"] = "X";
                }
                else
                {
                    newRow["Use"] = "O";
                }

                newRow["Model"] = f1.strModel[i];

                // All parameters are joined into one display string; for example, a 2PL item with
                // A = {1.2}, B = {-0.5} and C = 0.2 gives " 1.20  ,-0.50  , 0.20".
                string strPara = "";
                for (int j = 0; j < f1.dblParaA[i].Length; j++)
                {
                    strPara += string.Format("{0,5:f2}", f1.dblParaA[i][j]);
                }
                for (int j = 0; j < f1.dblParaB[i].Length; j++)
                {
                    strPara += string.Format("  ,{0,5:f2}", f1.dblParaB[i][j]);
                }
                // Only the three logistic models add dblParaC; other models show just their A and
                // B values.
                if (f1.strModel[i] == "1PL" || f1.strModel[i] == "2PL" || f1.strModel[i] == "3PL")
                {
                    strPara += string.Format("  ,{0,5:f2}", f1.dblParaC[i]);
                }

                newRow["Parameter"] = strPara;

                table.Rows.Add(newRow);
            }

            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.DataContext = table;
        }

        /// <summary>
        /// Only ID and Use are written back; the Model and Parameter columns are for display only.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                f1.strItemID[i] = table.Rows[i]["ID"].ToString();

                if (table.Rows[i]["Use"].ToString() == "O")
                {
                    f1.intUseItem[i] = 1;
                }
                else
                {
                    f1.intUseItem[i] = 0;
                }
            }

            this.Owner.Show();
            this.Close();
        }

        /// <summary>
        /// Marks an item O only if at least one of its dblParaA values is nonzero, so an item whose
        /// A values are all zero stays X.
        /// </summary>
        private void AllUseButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                table.Rows[i]["Use"] = "X";

                for (int j = 0; j < f1.dblParaA[i].Length; j++)
                {
                    if (f1.dblParaA[i][j] != 0)
                    {
                        table.Rows[i]["Use"] = "O";
                    }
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
            // Selected grid items are turned into positions in dataGrid.Items, and those positions
            // are used directly as table row and parameter indexes.
            foreach (int i in dataGrid.SelectedItems.OfType<object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[i]["Use"] = "X";

                for (int j = 0; j < f1.dblParaA[i].Length; j++)
                {
                    if (f1.dblParaA[i][j] != 0)
                    {
                        table.Rows[i]["Use"] = "O";
                    }
                }
            }

            dataGrid.DataContext = table;
        }

        private void SelDisUseButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (int i in dataGrid.SelectedItems.OfType<object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[i]["Use"] = "X";
            }

            dataGrid.DataContext = table;
        }

        /// <summary>
        /// Toggles the selected row: O becomes X, while X becomes O only when the item has a
        /// nonzero dblParaA value, the same rule the Use buttons follow.
        /// </summary>
        private void dataGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // IndexOf returns -1 when nothing is selected, and the check below skips that case.
            int ri = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
            if (ri >= 0)
            {
                if(table.Rows[ri][1].ToString()=="X")
                {
                    for (int i = 0; i < f1.dblParaA[ri].Length; i++)
                    {
                        if(f1.dblParaA[ri][i] != 0)
                        {
                            table.Rows[ri]["Use"] = "O";
                        }
                    }
                    
                }
                else
                {
                    table.Rows[ri]["Use"] = "X";
                }
                dataGrid.DataContext = table;
            }
        }
    }
}
