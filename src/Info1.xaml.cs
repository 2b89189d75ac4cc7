/*
 * Loads an item parameter file dropped onto a text box, parses each item's model and parameters
 * into parallel public arrays, and opens follow-on windows from two buttons. A drop puts the path
 * in ParaBox and calls ReadPFile, which reads the file twice: once to count item lines, once to
 * fill the arrays. It then sets CalcOK. The button handlers check CalcOK before hiding this window
 * and creating Info2, or Info3 then Info4. They pass on DIR, intLang and the scaling constant D
 * read from the file header.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EasyEstimation
{
    public partial class Info1 : Window
    {
        private MainWindow f1;
        /// <summary>
        /// Counts every line after the header, blank lines included, and sizes all per-item arrays.
        /// </summary>
        public int intAllItemNum;
        public string[] strItemID;
        /// <summary>
        /// Slopes per item: one element for 1PL, 2PL, 3PL, GRM and GRMA, and half of the numeric
        /// fields for NRM.
        /// </summary>
        public double[][] dblParaA;
        /// <summary>
        /// Per-item second parameters: one value for the PL models, every remaining field for GRM
        /// and GRMA, and the second half of the numeric fields for NRM.
        /// </summary>
        public double[][] dblParaB;
        /// <summary>
        /// Filled only for PL models; other items keep the default 0.
        /// </summary>
        public double[] dblParaC;
        /// <summary>
        /// 1 when the item has a nonzero slope, 0 when all its slopes are zero or its model is
        /// unrecognised.
        /// </summary>
        public int[] intUseItem;
        /// <summary>
        /// Gate checked by both buttons; only a successful ReadPFile sets it true.
        /// </summary>
        public bool CalcOK;
        public int intLang;
        public string[] strModel;
        /// <summary>
        /// Folder of the dropped file including its trailing backslash, passed on as OutFileName.
        /// </summary>
        public string DIR = "";
        /// <summary>
        /// Scaling constant taken from the file's header line; 1.0 until a file is read.
        /// </summary>
        public double D = 1.0;

        public Info1()
        {
            InitializeComponent();
        }

        public void setParent(MainWindow parent)
        {
            f1 = parent;
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrames at Background priority, so the
        /// frame ends once pending higher-priority work such as input and rendering has run.
        /// </summary>
        public void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            // Requires Owner to have been set by whoever opened this window; the owner is re-shown
            // before this one closes.
            this.Owner.Show();
            this.Close();
        }

        /// <summary>
        /// Relabels the controls for the current intLang and clears only the other menu item;
        /// callers set the checked one.
        /// </summary>
        private void Change_Lang()
        {
            if (intLang == 0)
            {
                ParatextBlock.Text = "Item Parameter File";
                ICCButton.Content = "Item Characteristic Curve";
                TestInfoButton.Content = "Test Characteristic Curve\r\nTest Information";
                MenuJapanese.IsChecked = false;
            }
            else
            {
                ParatextBlock.Text = "項目パラメタファイル";
                ICCButton.Content = "項目特性曲線";
                TestInfoButton.Content = "テスト特性曲線\r\nテスト情報量";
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
        /// intLang is expected to be assigned before the window loads. The red foreground marks
        /// that no file has been dropped yet, and ParaBox_Drop turns it black.
        /// </summary>
        private void InfoStart_Loaded(object sender, RoutedEventArgs e)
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
            ParaBox.Foreground = new SolidColorBrush(Colors.Red);
        }

        private void InfoStart_PreviewDragOver(object sender, DragEventArgs e)
        {
            InfoStart.Activate();
        }

        private void ParaBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted. Marking the event handled keeps the TextBox's own drag
            // handling from replacing this effect.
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

        private void ParaBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] strFile = (string[])e.Data.GetData(DataFormats.FileDrop);
                // With several files dropped, the loop leaves the last path in the box.
                foreach (string strFile0 in strFile)
                {
                    ParaBox.Text = strFile0;
                }

                ReadPFile();
                string Pfile = ParaBox.Text;
                // Strips the file name. For "C:\data\p.csv", i0 = 7 and j0 = 14 - 7 = 7, so
                // Remove(8, 6) gives "C:\data\". With no backslash, i0 = -1 and Remove(0, length)
                // gives "".
                int i0 = Pfile.LastIndexOf(@"\");
                int j0 = Pfile.Length - i0;
                DIR = Pfile.Remove(i0 + 1, j0 - 1);
                ParaBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Reads the path currently in ParaBox. Any exception while reading or parsing is caught
        /// below, shown as a message, and leaves CalcOK false.
        /// </summary>
        public void ReadPFile()
        {
            try
            {
                string Pfile = ParaBox.Text; //項目母数ファイル
                if (System.IO.File.Exists(Pfile))
                {
                    int i;
                    //ファイルの読込
                    using (StreamReader PFR = new StreamReader(Pfile, Encoding.GetEncoding("Shift-JIS")))
                    {
                        intAllItemNum = 0;
                        string PFline = PFR.ReadLine();

                        // The first line must match exactly, spacing included; any other header
                        // stops the read before items are counted.
                        if (PFline == "D = 1.702")
                        {
                            D = 1.702;
                            ConstDText.Text = "Const. D=1.702";
                        }
                        else if (PFline == "D = 1.0")
                        {
                            D = 1.0;
                            ConstDText.Text = "Const. D=1.0";
                        }
                        else
                        {
                            MessageBox.Show(this, "Please use parameter file from\r\n \"Ver. 1.4.0\" or \"later\"");
                            CalcOK = false;
                            return;
                        }

                        // First pass only counts lines, so the arrays below can be sized before
                        // parsing.
                        while ((PFline = PFR.ReadLine()) != null)
                        {
                            intAllItemNum++;//項目母数数の数カウント
                        }
                    }

                    strItemID = new string[intAllItemNum];
                    dblParaA = new double[intAllItemNum][];
                    dblParaB = new double[intAllItemNum][];
                    dblParaC = new double[intAllItemNum];
                    intUseItem = new int[intAllItemNum];
                    strModel = new string[intAllItemNum];

                    using (StreamReader PFR = new StreamReader(Pfile, Encoding.GetEncoding("Shift-JIS")))
                    {
                        // Second pass discards the header line again so that j lines up with item
                        // lines.
                        string PFline = PFR.ReadLine();

                        for (int j = 0; j < intAllItemNum; j++)
                        {
                            PFline = PFR.ReadLine();
                            if (PFline == null)
                            {
                                break;
                            }

                            string[] pfl = PFline.Split(',');
                            strItemID[j] = pfl[0].Trim();
                            strModel[j] = pfl[1].Trim();

                            // A line whose model matches none of the branches leaves its dblParaA
                            // and dblParaB entries null and intUseItem at 0.
                            i = 0;
                            //// modelを読み取り、それに応じて配列を設定
                            if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
                            {
                                dblParaA[j] = new double[1];
                                dblParaA[j][0] = System.Convert.ToDouble(pfl[2]);
                                dblParaB[j] = new double[1];
                                dblParaB[j][0] = System.Convert.ToDouble(pfl[3]);
                                dblParaC[j] = System.Convert.ToDouble(pfl[4]);
                                if (dblParaA[j][0] == 0)
                                {
                                    intUseItem[j] = 0;
                                }
                                else
                                {
                                    intUseItem[j] = 1;
                                }
                            }
                            else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
                            {
                                dblParaA[j] = new double[1];
                                dblParaA[j][0] = System.Convert.ToDouble(pfl[2]);
                                // After ID, model and slope, every field is a threshold. For
                                // "Q2,GRM,1.1,-1,0,1", i = 6 - 3 = 3 thresholds.
                                i = pfl.Length - 3;
                                dblParaB[j] = new double[i];
                                for (int m = 0; m < i; m++)
                                {
                                    dblParaB[j][m] = System.Convert.ToDouble(pfl[m + 3]);
                                }

                                if (dblParaA[j][0] == 0)
                                {
                                    intUseItem[j] = 0;
                                }
                                else
                                {
                                    intUseItem[j] = 1;
                                }
                            }
                            else if (strModel[j] == "NRM")
                            {
                                // After ID and model, the first half of the fields are slopes and
                                // the second half intercepts. For "Q3,NRM,a1,a2,b1,b2", Length 6
                                // gives i = 2, with A from fields 2 and 3 and B from fields 4 and
                                // 5. An odd count throws into the catch below.
                                i = (pfl.Length - 2) / 2;
                                if ((pfl.Length - 2) % 2 == 1)
                                {
                                    throw new Exception();
                                }

                                dblParaA[j] = new double[i];
                                dblParaB[j] = new double[i];

                                for (int k = 0; k < i; k++)
                                {
                                    dblParaA[j][k] = System.Convert.ToDouble(pfl[k + 2]);
                                    dblParaB[j][k] = System.Convert.ToDouble(pfl[k + 2 + dblParaA[j].Length]);
                                }

                                intUseItem[j] = 0;
                                // The item is marked usable if any one of its slopes is nonzero.
                                for (int k = 0; k < dblParaA[j].Length; k++)
                                {
                                    if (dblParaA[j][k] != 0)
                                    {
                                        intUseItem[j] = 1;
                                    }
                                }
                            }
                        }
                    }

                    // Reached also when the file ended early and the loop broke, leaving later
                    // entries unset.
                    CalcOK = true;
                }
                else
                {
                    MessageBox.Show(this, "No Parameter File !");
                    CalcOK = false;
                }
            }
            catch
            {
                MessageBox.Show(this, "Fail to read Parameter File !");
                CalcOK = false;
            }
        }

        private void ICCButton_Click(object sender, RoutedEventArgs e)
        {
            // Blocks opening the curve windows until a file has been read successfully.
            if (!CalcOK)
            {
                if (intLang == 0)
                {
                    MessageBox.Show(this, "Set the Parameter File !");
                }
                else
                {
                    MessageBox.Show(this, "パラメタファイルをセットしてください！");
                }
            }
            else
            {
                Visibility = Visibility.Hidden;
                // Info2 gets this window as owner and parent, plus DIR as OutFileName, the
                // language and D. This window stays hidden while Info2 is open.
                var Info2 = new Info2 { Owner = this, OutFileName = DIR, intLang = intLang, D = D };
                Info2.setParent(this);
                Visibility = Visibility.Hidden;
                Info2.Topmost = true;
                Info2.Left = Left;
                Info2.Top = Top;
                Info2.Show();
            }
        }

        private void TestInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CalcOK)
            {
                if (intLang == 0)
                {
                    MessageBox.Show("Set the Parameter File !");
                }
                else
                {
                    MessageBox.Show("パラメタファイルをセットしてください！");
                }
            }
            else
            {
                Visibility = Visibility.Hidden;
                // Info3 is shown modally, so Info4 is created only after Info3 closes.
                var Info3 = new Info3();
                Info3.setParent(this);
                Info3.intLang = intLang;
                Info3.Owner = this;
                Info3.Left = Left;
                Info3.Top = Top;
                Info3.ShowDialog();

                // Info4 receives the same folder, language and D as Info2 and is opened
                // non-modally on top at this window's position.
                var Info4 = new Info4 { OutFileName = DIR, intLang = intLang };
                Info4.setParent(this);
                Info4.Owner = this;
                Info4.D = D;
                Visibility = Visibility.Hidden;
                Info4.Topmost = true;
                Info4.Left = Left;
                Info4.Top = Top;
                Info4.Show();
            }
        }
    }
}
