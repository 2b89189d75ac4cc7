/*
 * Lets the user choose which items of the parent Info1 window are used. On load it copies each
 * item's ID, model, use flag and formatted parameters from the parent's parallel arrays into a
 * DataTable bound to the grid. The buttons and row clicks change only the table's "Use" column. OK
 * writes the IDs and flags back to the parent, shows the owner and closes. setParent must be
 * called before the window loads, because every handler reads the parent through f1.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasyEstimation
{
    public partial class Info3 : Window
    {
        /// <summary>
        /// Parent whose arrays strItemID, strModel, intUseItem, dblParaA and dblParaB are indexed
        /// by item number and must hold at least intAllItemNum entries.
        /// </summary>
        Info1 f1;

        /// <summary>
        /// 0 selects English labels; any other value selects Japanese.
        /// </summary>
        public int intLang;
        /// <summary>
        /// Row i mirrors parent item i, and every handler indexes the table and the parent arrays
        /// with the same number.
        /// </summary>
        public DataTable table;

        public Info3()
        {
            InitializeComponent();
        }

        public void setParent(Info1 parent)
        {
            f1 = parent;
        }

        private void InfoSelItem_Loaded(object sender, RoutedEventArgs e)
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

            table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Model");
            table.Columns.Add("Use");
            table.Columns.Add("Parameter");

            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                DataRow dr = table.NewRow();
                dr["ID"] = f1.strItemID[i];
                dr["Model"] = f1.strModel[i];

                // An intUseItem of 0 shows "X"; any other value shows "O".
                if (f1.intUseItem[i] == 0)
                {
                    dr["Use"] = "X";
                }
                else
                {
                    dr["Use"] = "O";
                }

                // Each value is right-aligned to width 5 with two decimals. For example, A {1.2,
                // 0.5}, B {-0.3} and a 2PL model with C 0 give " 1.20 0.50  ,-0.30  , 0.00".
                string da = "";
                for (int j = 0; j < f1.dblParaA[i].Length; j++)
                {
                    da += $"{f1.dblParaA[i][j],5:f2}";
                }
                for (int j = 0; j < f1.dblParaB[i].Length; j++)
                {
                    da += $"  ,{f1.dblParaB[i][j],5:f2}";
                }
                // The C parameter is appended only for these three model strings.
                if (f1.strModel[i] == "1PL" || f1.strModel[i] == "2PL" || f1.strModel[i] == "3PL")
                {
                    da += $"  ,{f1.dblParaC[i],5:f2}";
                }
                dr["Parameter"] = da;
                
                table.Rows.Add(dr);
            }

            // With auto-generation off, the grid shows only the columns declared for it in its
            // markup.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.DataContext = table;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Any "Use" value other than "O" is stored as 0.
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

            // Owner must be set by whoever opened this window.
            Owner.Show();
            Close();
        }

        private void AllUseButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < f1.intAllItemNum; i++)
            {
                // The row is reset to "X" and becomes "O" only if some A parameter is nonzero, so
                // an item whose A array is empty or all zero stays unused.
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
            // Each selected row is turned into its position in dataGrid.Items, and that position
            // is used as both the table row and the parent item index.
            foreach (int x in dataGrid.SelectedItems.OfType<Object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[x]["Use"] = "X";
                for (int j = 0; j < f1.dblParaA[x].Length; j++)
                {
                    if (f1.dblParaA[x][j] != 0)
                    {
                        table.Rows[x]["Use"] = "O";
                    }
                }
            }            
            dataGrid.DataContext = table;
        }

        private void SelDisUseButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (int x in dataGrid.SelectedItems.OfType<Object>().Select(i => dataGrid.Items.IndexOf(i)).ToArray())
            {
                table.Rows[x]["Use"] = "X";                
            }
            dataGrid.DataContext = table;
        }

        private void dataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // IndexOf returns -1 when nothing is selected, and the check below skips that
                // case.
                int x = dataGrid.Items.IndexOf(dataGrid.SelectedItem);
                if (x >= 0)
                {
                    // Column 2 is "Use". A click flips "O" to "X", but flips "X" to "O" only when
                    // some A parameter is nonzero.
                    if (table.Rows[x][2].ToString() == "X")
                    {
                        for (int j = 0; j < f1.dblParaA[x].Length; j++)
                        {
                            if (f1.dblParaA[x][j] != 0)
                            {
                                table.Rows[x]["Use"] = "O";
                            }
                        }
                    }
                    else
                    {
                        table.Rows[x]["Use"] = "X";
                    }
                    dataGrid.DataContext = table;
                }
            }
            catch { }
        }
    }
}
