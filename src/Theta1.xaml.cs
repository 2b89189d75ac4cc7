/*
 * Estimates examinee ability scores from item response data, in a WPF window, using item
 * parameters read from a file. ReadDataButton_Click loads the parameter file and then the
 * fixed-column response file into shared arrays and opens a Theta2 dialog; StartButton_Click then
 * runs calc and OutPut_File. calc handles each examinee with bisection-based MLE or MAP,
 * quadrature-based EAP, or rejection-sampled plausible values; for Population it instead runs an
 * E_step/M_step loop that estimates a latent distribution on a uniform grid. The probability
 * helpers cover logistic (1PL/2PL/3PL), graded (GRM/GRMA) and nominal (NRM) items, and the CalcOK
 * flag gates each stage so that a failed read or calculation stops the later ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace EasyEstimation
{
	public partial class Theta1 : Window
	{
		MainWindow f1;
		public Theta1()
		{
			InitializeComponent();
		}
		public void setParent(MainWindow parent)
		{
			this.f1 = parent;
		}
		/// <summary>
		/// Character that marks a missing response. ReadData replaces it with the OmitBox text, or
		/// with "P" when that box is empty.
		/// </summary>
		public string omitChar = "";
		/// <summary>
		/// Holds the prior variance, not the SD. calc squares the SD typed for MAP or PV, so an SD
		/// of 2 stores 4, and both dnorm and the MAP gradient term divide by this value.
		/// </summary>
		public double MAPVar = 1;
		/// <summary>
		/// State words of the generator in RndXorShift. Before drawing plausible values, calc
		/// resets x, y and z to these starting values and t to 0, so a fixed seed option repeats
		/// the same draws.
		/// </summary>
		public int rndx = 123456789;
		public int rndy = 362436069;
		public int rndz = 521288629;
		/// <summary>
		/// Seed word taken from the tick counter. calc overwrites it before plausible values are
		/// drawn, according to the seed option that is checked.
		/// </summary>
		public int rndw = System.Environment.TickCount * System.Environment.TickCount;
		/// <summary>
		/// Number of items, counted as the parameter-file lines after the header. ReadData reads
		/// this many response characters per line, so ReadParaFile must run first.
		/// </summary>
		public int intAllItemNum;
		/// <summary>
		/// Number of examinees, counted as the lines of the data file.
		/// </summary>
		public int intSubNum;
		public string[] strItemID;
		/// <summary>
		/// Slopes per item: a single value for logistic and graded items, and one value per
		/// category for NRM items.
		/// </summary>
		public double[][] dblParaA;
		/// <summary>
		/// Location values per item: one difficulty for logistic items, the thresholds for graded
		/// items (categories = length + 1), and the per-category intercepts for NRM items.
		/// </summary>
		public double[][] dblParaB;
		/// <summary>
		/// Lower asymptote of logistic items; other models leave it at 0.
		/// </summary>
		public double[] dblParaC;
		/// <summary>
		/// Ability estimate and standard error for each examinee. 999 in both marks an examinee who
		/// got no estimate, and the output writes NONE for that examinee.
		/// </summary>
		public double[] dblTheta;
		public double[] dblSE;
		/// <summary>
		/// Raw score and highest possible score over the answered, used items. Both are only filled
		/// when no item uses NRM.
		/// </summary>
		public int[] intRawScore;
		public int[] MaxScore;
		/// <summary>
		/// Plausible values indexed [examinee, draw]. A draw that rejection sampling never filled
		/// keeps the array default of 0.
		/// </summary>
		public double[,] dblPV;
		/// <summary>
		/// Logistic scaling constant, set from the first line of the parameter file.
		/// </summary>
		public double D = 1;
		/// <summary>
		/// Responses indexed [examinee, item] as 0-based category numbers, with 999 for a missing
		/// response.
		/// </summary>
		public int[,] intData;
		public string[] strID;
		public DateTime nowTime;
		/// <summary>
		/// Success flag shared by ReadParaFile, ReadData, ReadPreDist, calc and OutPut_File. Each
		/// stage clears it on failure, and the later stages check it.
		/// </summary>
		public bool CalcOK;
		/// <summary>
		/// Bounds for the bisection and for the 0.2-step grid search in calc.
		/// </summary>
		public double MinTheta = -10;
		public double MaxTheta = 10;
		/// <summary>
		/// Prior mean for MAP, and the mean of the latent normal for plausible values.
		/// </summary>
		public double MAPMean;
		/// <summary>
		/// Quadrature points and weights read by ReadPreDist. EAP uses them, and plausible values
		/// use them after rescaling.
		/// </summary>
		public double[] dblPreDist;
		public double[] dblPreDistP;
		public int intQuadNum;
		/// <summary>
		/// Expected counts from E_step: r_jkc[item, point][category] sums each examinee's posterior
		/// weight at a point under the category that examinee chose, and n_jk sums those counts
		/// over categories.
		/// </summary>
		public double[,] n_jk;
		public double[,][] r_jkc;
		/// <summary>
		/// Number of examinees with a non-missing response to each used item; M_step divides by it.
		/// </summary>
		public int[] intSubNumJ;
		/// <summary>
		/// Uniform grid and weights for Population estimation, updated in place by M_step.
		/// </summary>
		public double[] dblNPreDist;
		public double[] dblNPreDistP;
		public int intNQuadNum;
		public double dblPOPmean;
		public double dblPOPsd;
		/// <summary>
		/// Largest absolute change of any grid weight in the last M_step. The EM loop stops once it
		/// is at most 0.001.
		/// </summary>
		public double kijun_All;
		public int times_All;
		/// <summary>
		/// 1 when an item takes part in scoring, 0 when all of its slopes are zero; an item marked
		/// 0 is skipped everywhere.
		/// </summary>
		public int[] intUseItem;
		public int rndt;
		/// <summary>
		/// 0 selects English text; any other value selects Japanese.
		/// </summary>
		public int intLang;
		/// <summary>
		/// Person-fit statistics filled after estimation: mean-square outfit and infit, their
		/// standardized forms, and the summed variance and variance-of-variance terms that infit
		/// needs.
		/// </summary>
		public double[] dblInFit;
		public double[] dblInFitS;
		public double[] dblOutFit;
		public double[] dblOutFitS;
		public double[] dblW;
		public double[] dblq2;
		public double[] dblq;
		public string[] strModel;
		/// <summary>
		/// True when any item is NRM. Raw scores, the full/zero handling and the fit statistics are
		/// then skipped, and the output drops those columns.
		/// </summary>
		public bool booNRM;
		/// <summary>
		/// Lets the UI repaint during long work on the UI thread. It pushes a nested dispatcher
		/// frame and queues ExitFrames at Background priority, so everything of higher priority
		/// that is waiting runs before the frame ends.
		/// </summary>
		public void DoEvents()
		{
			var frame = new System.Windows.Threading.DispatcherFrame();
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(ExitFrames), frame);
			System.Windows.Threading.Dispatcher.PushFrame(frame);
		}
		public object ExitFrames(object f)
		{
			((System.Windows.Threading.DispatcherFrame)f).Continue = false;
			return null;
		}
		/// <summary>
		/// Shows the owner window again before closing, because ReadDataButton_Click hides this
		/// window while its dialog is open.
		/// </summary>
		void End_button_Click(object sender, RoutedEventArgs e)
		{
			this.Owner.Show();
			this.Close();
		}
		/// <summary>
		/// Switches every label to English (intLang 0) or Japanese and unchecks the menu item of
		/// the other language.
		/// </summary>
		void Change_Lang()
		{
			if (intLang == 0)
			{
				this.textBlock1.Text = "Data File";
				this.textBlock2.Text = "ID column";
				this.textBlock3.Text = "Number of Characters for ID";
				this.textBlock4.Text = "Response Data column";
				this.textBlock5.Text = "Character of Omit";
				this.textBlock6.Text = "Output File";
				this.textBlock8.Text = "Minimum value in Data";
				this.MethodtextBlock.Text = "Estimaton Method";
				this.MAPOptiontextBlock1.Text = "Prior Distribution (Normal)";
				this.MAPOptiontextBlock2.Text = "Mean";
				this.MAPOptiontextBlock3.Text = "SD";
				this.EAPOptiontextBlock.Text = "Prior Distribution File";
				this.POPOptiontextBlock2.Text = "Points";
				this.POPOptiontextBlock3.Text = "Initial Distribution (Uniform)";
				this.PVOptiontextBlock1.Text = "Latent Distribution (Normal)";
				this.PVOptiontextBlock2.Text = "Mean";
				this.PVOptiontextBlock3.Text = "SD";
				this.PVOptiontextBlock4.Text = "Number of PVs";
				this.ParatextBlock.Text = "Item Parameter File";
				this.MLEFullZeroCheck.Content = "Correction for Full or Zero score (1PL or 2PL only)";
				this.MenuJapanese.IsChecked = false;
			}
			else
			{
				this.textBlock1.Text = "データファイル";
				this.textBlock2.Text = "ID開始桁";
				this.textBlock3.Text = "IDの文字数";
				this.textBlock4.Text = "反応データ開始桁";
				this.textBlock5.Text = "欠測値文字列";
				this.textBlock6.Text = "出力ファイル";
				this.textBlock8.Text = "データの最小値";
				this.MethodtextBlock.Text = "推定方法";
				this.MAPOptiontextBlock1.Text = "事前分布 (正規分布)";
				this.MAPOptiontextBlock2.Text = "平均";
				this.MAPOptiontextBlock3.Text = "SD";
				this.EAPOptiontextBlock.Text = "事前分布ファイル";
				this.POPOptiontextBlock2.Text = "分割数";
				this.POPOptiontextBlock3.Text = "初期分布 (一様分布)";
				this.PVOptiontextBlock1.Text = "事前分布 (正規分布)";
				this.PVOptiontextBlock2.Text = "平均";
				this.PVOptiontextBlock3.Text = "SD";
				this.PVOptiontextBlock4.Text = "Plausible Valueの数";
				this.ParatextBlock.Text = "項目パラメタファイル";
				this.MLEFullZeroCheck.Content = "全問正答誤答処理 (1PL or 2PL only)";
				this.MenuEnglish.IsChecked = false;
			}
		}
		void MenuEnglish_Click(object sender, RoutedEventArgs e)
		{
			this.MenuEnglish.IsChecked = true;
			this.MenuJapanese.IsChecked = false;
			intLang = 0;
			Change_Lang();
		}
		void MenuJapanese_Click(object sender, RoutedEventArgs e)
		{
			this.MenuEnglish.IsChecked = false;
			this.MenuJapanese.IsChecked = true;
			intLang = 1;
			Change_Lang();
		}
		/// <summary>
		/// Opens a Theta3 dialog as a modal child centred over this window, with this window passed
		/// through setParent.
		/// </summary>
		void RangeTheta_Click(object sender, RoutedEventArgs e)
		{
			Theta3 win = new Theta3();
			win.setParent(this);
			win.Owner = this;
			win.Topmost = true;
			win.Left = this.Left + (this.Width / 2) - (win.Width / 2);
			win.Top = this.Top + (this.Height / 2) - (win.Height / 2);
			win.ShowDialog();
		}
		/// <summary>
		/// Each of the four seed checkboxes unchecks the other three when it is checked, so they
		/// act as one exclusive choice.
		/// </summary>
		void Random_Checked(object sender, RoutedEventArgs e)
		{
			AllOne.IsChecked = false;
			AllNine.IsChecked = false;
			Order.IsChecked = false;
		}
		void AllOne_Checked(object sender, RoutedEventArgs e)
		{
			Random.IsChecked = false;
			AllNine.IsChecked = false;
			Order.IsChecked = false;
		}
		void AllNine_Checked(object sender, RoutedEventArgs e)
		{
			Random.IsChecked = false;
			AllOne.IsChecked = false;
			Order.IsChecked = false;
		}
		void Order_Checked(object sender, RoutedEventArgs e)
		{
			Random.IsChecked = false;
			AllOne.IsChecked = false;
			AllNine.IsChecked = false;
		}
		/// <summary>
		/// Sets the starting UI state: labels in the current language, file boxes in red until a
		/// file is dropped, MLE chosen with only its tab enabled, and Start disabled until reading
		/// succeeds.
		/// </summary>
		void ThetaStart_Loaded(object sender, RoutedEventArgs e)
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
			DataFileBox.Foreground = new SolidColorBrush(Colors.Red);
			ParaBox.Foreground = new SolidColorBrush(Colors.Red);
			Combo01Box.SelectedIndex = 1;
			StartButton.IsEnabled = false;
			MethodBox.Text = "MLE";
			MLETab.IsEnabled = true;
			MAPTab.IsEnabled = false;
			EAPTab.IsEnabled = false;
			POPTab.IsEnabled = false;
			PVTab.IsEnabled = false;
			this.textBlock9.Visibility = Visibility.Hidden;
			Random.IsChecked = true;
		}
		void ThetaStart_PreviewDragOver(object sender, DragEventArgs e)
		{
			ThetaStart.Activate();
		}
		/// <summary>
		/// Any text that does not parse as an int is wiped, so the column boxes hold only integers
		/// or nothing.
		/// </summary>
		void IDColBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			int result;
			if (int.TryParse(tb.Text, out result) == false || tb.Text == "")
				tb.Text = "";
		}
		void IDNumBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			int result;
			if (int.TryParse(tb.Text, out result) == false || tb.Text == "")
				tb.Text = "";
		}
		void DataColBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			int result;
			if (int.TryParse(tb.Text, out result) == false || tb.Text == "")
				tb.Text = "";
		}
		/// <summary>
		/// Accepts a drag only when it carries files, and marks the event handled so the text box
		/// does not apply its own drag behaviour.
		/// </summary>
		void DataFileBox_PreviewDragOver(object sender, DragEventArgs e)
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
		/// Puts the dropped path in the box and fills in a default output name from it.
		/// </summary>
		void DataFileBox_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// If several files are dropped, the last one in the list ends up in the box.
				foreach (string s in (string[])e.Data.GetData(DataFormats.FileDrop))
				{
					DataFileBox.Text = s;
				}
				DataFileBox.Foreground = new SolidColorBrush(Colors.Black);
				string TempString;
				TempString = DataFileBox.Text;
				int lnfrom, lnto;
				string TempString2;
				// Cuts the path at its last dot, or keeps all of it when there is none. For
				// example "scores.dat" becomes "scores" and then "scoresThetaMLE.csv".
				lnfrom = TempString.LastIndexOf(".");
				if (lnfrom == -1) lnfrom = TempString.Length;
				lnto = TempString.Length - lnfrom;
				TempString2 = TempString.Remove(lnfrom, lnto);
				// Method indexes 0 to 4 map to the MLE, MAP, EAP, Population and Plausible Value
				// output suffixes.
				if (MethodBox.SelectedIndex == 0)
				{
					OutBox.Text = TempString2 + "ThetaMLE.csv";
				}
				else if(MethodBox.SelectedIndex == 1)
				{
					OutBox.Text = TempString2 + "ThetaMAP.csv";
				}
				else if(MethodBox.SelectedIndex == 2)
				{
					OutBox.Text = TempString2 + "ThetaEAP.csv";
				}
				else if(MethodBox.SelectedIndex == 3)
				{
					OutBox.Text = TempString2 + "ThetaPOP.csv";
				}
				else if(MethodBox.SelectedIndex == 4)
				{
					OutBox.Text = TempString2 + "ThetaPV.csv";
				}
			}
		}
		void ParaBox_PreviewDragOver(object sender, DragEventArgs e)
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
		void ParaBox_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				foreach (string s in (string[])e.Data.GetData(DataFormats.FileDrop))
				{
					ParaBox.Text = s;
				}
				ParaBox.Foreground = new SolidColorBrush(Colors.Black);
			}
		}
		/// <summary>
		/// Enables only the tab for the chosen method, by comparing the combo text, and moves focus
		/// to it. It then rebuilds the default output name with the matching suffix.
		/// </summary>
		void MethodBox_DropDownClosed(object sender, EventArgs e)
		{
			if (this.MethodBox.Text == "MLE")
			{
				MLETab.IsEnabled = true;
				MLETab.Focus();
				MAPTab.IsEnabled = false;
				EAPTab.IsEnabled = false;
				POPTab.IsEnabled = false;
				PVTab.IsEnabled = false;
			}
			else if (this.MethodBox.Text == "MAP")
			{
				MLETab.IsEnabled = false;
				MAPTab.IsEnabled = true;
				MAPTab.Focus();
				EAPTab.IsEnabled = false;
				POPTab.IsEnabled = false;
				PVTab.IsEnabled = false;
			}
			else if (this.MethodBox.Text == "EAP")
			{
				MLETab.IsEnabled = false;
				MAPTab.IsEnabled = false;
				EAPTab.IsEnabled = true;
				EAPTab.Focus();
				POPTab.IsEnabled = false;
				PVTab.IsEnabled = false;
			}
			else if (this.MethodBox.Text == "Population")
			{
				MLETab.IsEnabled = false;
				MAPTab.IsEnabled = false;
				EAPTab.IsEnabled = false;
				POPTab.IsEnabled = true;
				POPTab.Focus();
				PVTab.IsEnabled = false;
			}
			else if (this.MethodBox.Text == "Plausible Value")
			{
				MLETab.IsEnabled = false;
				MAPTab.IsEnabled = false;
				EAPTab.IsEnabled = false;
				POPTab.IsEnabled = false;
				PVTab.IsEnabled = true;
				PVTab.Focus();
			}
			// The output name is rebuilt only when the data path contains a dot; otherwise OutBox
			// is left as it is.
			if (DataFileBox.Text.LastIndexOf(".") != -1)
			{
				string TempString;
				TempString = DataFileBox.Text;
				int lnfrom, lnto;
				string TempString2;
				lnfrom = TempString.LastIndexOf(".");
				lnto = TempString.Length - lnfrom;
				TempString2 = TempString.Remove(lnfrom, lnto);
				if (MethodBox.SelectedIndex == 0)
				{
					OutBox.Text = TempString2 + "ThetaMLE.csv";
				}
				else if(MethodBox.SelectedIndex == 1)
				{
					OutBox.Text = TempString2 + "ThetaMAP.csv";
				}
				else if(MethodBox.SelectedIndex == 2)
				{
					OutBox.Text = TempString2 + "ThetaEAP.csv";
				}
				else if(MethodBox.SelectedIndex == 3)
				{
					OutBox.Text = TempString2 + "ThetaPOP.csv";
				}
				else if(MethodBox.SelectedIndex == 4)
				{
					OutBox.Text = TempString2 + "ThetaPV.csv";
				}
			}
		}
		/// <summary>
		/// Reads the parameter file before the data file, because ReadData needs the item count. On
		/// success it hides this window behind a modal Theta2 dialog and enables Start only if
		/// CalcOK is still true after the dialog closes.
		/// </summary>
		void ReadDataButton_Click(object sender, RoutedEventArgs e)
		{
			StatusBox.Text += "\r\n\r\n[Read Parameter File]";
			ReadParaFile();
			StatusBox.Text += "\r\n\r\nComplieted Reading Parameter File";
			StatusBox.Text += "\r\n\r\n[Read Data File]";
			ReadData();
			StatusBox.Text += "\r\n\r\nComplieted Reading Data File";
			StatusBox.ScrollToEnd();
			if (CalcOK)
			{
				Theta2 win = new Theta2();
				win.setParent(this);
				win.Owner = this;
				win.intLang = this.intLang;
				this.Visibility = Visibility.Hidden;
				win.Topmost = true;
				win.Left = Left;
				win.Top = Top;
				win.ShowDialog();
				StatusBox.ScrollToEnd();
				if (CalcOK)
				{
					this.StartButton.IsEnabled = true;
				}
				this.textBlock9.Visibility = Visibility.Hidden;
			}
		}
		/// <summary>
		/// Loads the response file in two passes: first it counts lines to size intData and strID,
		/// then it parses each line. Any exception is caught, reported with a line number, and
		/// clears CalcOK.
		/// </summary>
		public void ReadData()
		{
			intSubNum = 0;
			int readLine = 0;
			StreamReader sr = null;
			try
			{
				string DataFile = DataFileBox.Text;
				if (intLang == 0)
				{
					StatusBox.Text += "\r\nData File = "  + DataFile;
				}
				else
				{
					StatusBox.Text += "\r\nデータファイル　＝　" + DataFile;
				}
				DoEvents();
				if (File.Exists(DataFile))
				{
					// The first pass only counts lines; the file is reopened so that parsing
					// starts at the top again.
					sr = new StreamReader(DataFile, Encoding.GetEncoding("Shift-JIS"));
					string line = "";
					while ((line = sr.ReadLine()) != null)
					{
						intSubNum++;
					}
					sr.Close();
					sr = new StreamReader(DataFile, Encoding.GetEncoding("Shift-JIS"));
					intData = new int[intSubNum, intAllItemNum];
					strID = new string[intSubNum];
					// The loop body runs once: a parse failure reports the problem and returns
					// with CalcOK false, and success ends the loop.
					int IDNum = 5;
					bool loop = false;
					while (loop == false)
					{
						try
						{
							IDNum = Convert.ToInt32(IDNumBox.Text);
							loop = true;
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
							CalcOK = false;
							return;
						}
					}
					omitChar = OmitBox.Text;
					if (omitChar == "")
					{
						omitChar = "P";
					}
					int i = 0;
					while ((line = sr.ReadLine()) != null)
					{
						// IDColBox is 1-based, so column 3 with IDNum 5 takes characters 2 to 6 of
						// the 0-based string.
						strID[i] = line.Substring(Convert.ToInt32(IDColBox.Text) - 1, IDNum);
						// Drops everything before the response column so that character j is item
						// j. For example, DataColBox 11 removes the first 10 characters.
						line = line.Remove(0, Convert.ToInt32(DataColBox.Text) - 1);
						for (int j = 0; j < intAllItemNum; j++)
						{
							// Each response is one character. The omit character becomes 999;
							// anything else is read as a hexadecimal digit, so "A" is 10, and a
							// digit that is not hexadecimal throws into the catch below.
							if (line.Substring(j, 1) == omitChar)
							{
								intData[i, j] = 999;
							}
							else if (Combo01Box.Text == "1")
							{
								// When the data minimum is 1, one is subtracted so categories
								// start at 0 and can index the probability arrays; for example "3"
								// is stored as 2.
								intData[i, j] = Convert.ToInt32(line.Substring(j, 1), 16) - 1;
							}
							else
							{
								intData[i, j] = Convert.ToInt32(line.Substring(j, 1), 16);
							}
						}
						i++;
						// Keeps the 1-based number of the next line to be parsed, so the error
						// message can name the line that failed.
						readLine = i + 1;
					}
					sr.Close();
					if (intLang == 0)
					{
						StatusBox.Text += "\r\nNumber of items = " + intAllItemNum.ToString() + " , Number of Examinees = " + intSubNum.ToString() + ".";
					}
					else
					{
						StatusBox.Text += "\r\n項目数　" + intAllItemNum.ToString()
							+ "　，　受験者数　" + intSubNum.ToString() + "　でした．";
					}
					// ReadData only ever clears CalcOK, so a successful read leaves the value that
					// ReadParaFile set.
					if (CalcOK)
					{
						CalcOK = true;
					}
				}
				else
				{
					if (intLang == 0)
					{
						MessageBox.Show(this, "No Data File !");
					}
					else
					{
						MessageBox.Show(this, "データファイルが見つかりません！");
					}
					CalcOK = false;
				}
			}
			catch
			{
				if (intLang == 0)
				{
					MessageBox.Show(this, "Fail to read Data File !\r\n" + "Line " + readLine.ToString());
				}
				else
				{
					MessageBox.Show(this, "データファイル読み込み失敗!\r\n" + readLine.ToString() + " 行目");
				}
				CalcOK = false;
			}
			finally
			{
				// Closes whichever reader is still open after an early return or an exception.
				if (sr != null)
				{
					sr.Close();
				}
			}
		}
		/// <summary>
		/// Reads the parameter file: a header that sets D, then one comma-separated line per item
		/// with ID, model name and that model's values. Lines are counted first to size the arrays.
		/// An unexpected header, a missing file, a field that cannot be parsed or an NRM line with
		/// an odd number of values clears CalcOK.
		/// </summary>
		public void ReadParaFile()
		{
			StreamReader sr = null;
			try
			{
				String ParaFile = ParaBox.Text;
				if (intLang == 0)
				{
					StatusBox.Text += "\r\nParameter File = " + ParaFile;
				}
				else
				{
					StatusBox.Text += "\r\nパラメータファイル ＝ " + ParaFile;
				}
				StatusBox.ScrollToEnd();
				if (File.Exists(ParaFile))
				{
					sr = new StreamReader(ParaFile, Encoding.GetEncoding("Shift-JIS"));
					intAllItemNum = 0;
					string Line = sr.ReadLine();
					// The header must match one of these two strings exactly; any other first line
					// stops the read with CalcOK false.
					if (Line == "D = 1.702")
					{
						D = 1.702;
					}
					else if (Line == "D = 1.0")
					{
						D = 1;
					}
					else
					{

						MessageBox.Show(this, "Please use parameter file from\r\n \"Ver. 2.0.0\" or \"later\"");
						CalcOK = false;
						return;
					}
					// Every line after the header counts as an item, blank lines included.
					while ((Line = sr.ReadLine()) != null)
					{
						intAllItemNum++;
					}
					sr.Close();
					if (intLang == 0)
					{
						StatusBox.Text += "\r\nNumber of Items = " + intAllItemNum.ToString() + " .";
					}
					else
					{
						StatusBox.Text += "\r\n項目数は　" + intAllItemNum.ToString() + "　でした．";
					}
					StatusBox.ScrollToEnd();
					strItemID = new string[intAllItemNum];
					dblParaA = new double[intAllItemNum][];
					dblParaB = new double[intAllItemNum][];
					dblParaC = new double[intAllItemNum];
					intUseItem = new int[intAllItemNum];
					strModel = new string[intAllItemNum];
					// The file is reopened and the header is skipped again so that index i lines
					// up with the i-th item line.
					sr = new StreamReader(ParaFile, Encoding.GetEncoding("Shift-JIS"));
					Line = sr.ReadLine();
					for (int i = 0; i < intAllItemNum; i++)
					{
						Line = sr.ReadLine();
						if (Line == null)break;
						string[] TempSt;
						TempSt = Line.Split(',');
						strItemID[i] = TempSt[0].Trim();
						strModel[i] = TempSt[1].Trim();
						int CatNum = 0;
						// Logistic lines read fields 2 to 4 as slope, difficulty and lower
						// asymptote for all three model names.
						if (strModel[i] == "1PL" || strModel[i] == "2PL" || strModel[i] == "3PL")
						{
							dblParaA[i] = new double[1];
							dblParaA[i][0] = Convert.ToDouble(TempSt[2]);
							dblParaB[i] = new double[1];
							dblParaB[i][0] = Convert.ToDouble(TempSt[3]);
							dblParaC[i] = Convert.ToDouble(TempSt[4]);
							// A zero slope removes the item from scoring through intUseItem.
							if (dblParaA[i][0] == 0)
							{
								intUseItem[i] = 0;
							}
							else
							{
								intUseItem[i] = 1;
							}
						}
						else if (strModel[i] == "GRM" || strModel[i] == "GRMA")
						{
							dblParaA[i] = new double[1];
							dblParaA[i][0] = Convert.ToDouble(TempSt[2]);
							// Graded items take every field after the slope as a threshold. For
							// example "Q1,GRM,1.2,-1,0,1" has 6 fields, giving 3 thresholds and 4
							// categories.
							CatNum = TempSt.Length - 3;
							dblParaB[i] = new double[CatNum];
							for (int j = 0; j < CatNum; j++)
							{
								dblParaB[i][j] = Convert.ToDouble(TempSt[j + 3]);
							}
							if (dblParaA[i][0] == 0)
							{
								intUseItem[i] = 0;
							}
							else
							{
								intUseItem[i] = 1;
							}
						}
						else if (strModel[i] == "NRM")
						{
							// NRM lines hold all slopes and then all intercepts, one of each per
							// category. For example 8 fields give (8-2)/2 = 3 categories, while an
							// odd count throws so the catch reports the file as unreadable.
							CatNum = (TempSt.Length - 2) / 2;
							if ((TempSt.Length - 2) % 2 == 1)
							{
								throw new System.Exception();
							}
							dblParaA[i] = new double[CatNum];
							dblParaB[i] = new double[CatNum];
							for (int j = 0; j < CatNum; j++)
							{
								dblParaA[i][j] = Convert.ToDouble(TempSt[j + 2]);
								dblParaB[i][j] = Convert.ToDouble(TempSt[j + 2 + dblParaA[i].Length]);
							}
							// An NRM item stays in use if any one of its category slopes is
							// nonzero.
							intUseItem[i] = 0;
							for (int j = 0; j < dblParaA[i].Length; j++)
							{
								if (dblParaA[i][j] != 0)
								{
									intUseItem[i] = 1;
								}
							}
						}
					}
					sr.Close();
					CalcOK = true;
				}
				else
				{
					if (intLang == 0)
					{
						MessageBox.Show(this, "No Parameter File !");
					}
					else
					{
						MessageBox.Show(this, "パラメタファイルが存在しません");
					}
					CalcOK = false;
				}
			}
			catch
			{
				if (intLang == 0)
				{
					MessageBox.Show(this, "Fail to read Parameter File !");
				}
				else
				{
					MessageBox.Show(this, "パラメタファイルの読み込みに失敗しました！");
				}
				CalcOK = false;
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
		}
		/// <summary>
		/// Runs the estimation and then writes the file, calling DoEvents so the status text shows
		/// between steps. Start is disabled afterwards, so a new run needs the files read again.
		/// </summary>
		void StartButton_Click(object sender, RoutedEventArgs e)
		{
			if (intLang == 0)
			{
				StatusBox.Text = "[Start]";
			}
			else
			{
				StatusBox.Text = "推定開始!!";
			}
			DoEvents();
			if (D == 1.702)
			{
				ConstDText.Text = "Const. D=1.702";
			}
			else
			{
				ConstDText.Text = "Const. D=1.0";
			}
			StatusBox.Text += "\r\n";
			if (intLang == 0)
			{
				StatusBox.Text += "\r\n[Start Calculation]";
			}
			else
			{
				StatusBox.Text += "\r\n推定開始！";
			}
			this.textBlock9.Visibility = Visibility.Visible;
			this.textBlock9.Foreground = new SolidColorBrush(Colors.Red);
			textBlock9.Text = "Calculating!";
			calc();
			DoEvents();
			StatusBox.Text += "\r\n";
			if (intLang == 0)
			{
				StatusBox.Text += "\r\n[Write Result]";
			}
			else
			{
				StatusBox.Text += "\r\n計算結果　書き込み";
			}
			StatusBox.ScrollToEnd();
			OutPut_File();
			DoEvents();
			StatusBox.Text += "\r\n";
			StatusBox.Text += "\r\n[END]";
			StatusBox.ScrollToEnd();
			this.textBlock9.Foreground = new SolidColorBrush(Colors.Black);
			textBlock9.Text = "Finished!";
			this.StartButton.IsEnabled = false;
		}
		/// <summary>
		/// Does the estimation. Population runs EM on a grid; every other method works per
		/// examinee. MLE, MAP and EAP then go on to person-fit statistics when no item is NRM. Any
		/// exception inside clears CalcOK and shows a failure message, and calling it with CalcOK
		/// already false only shows the message.
		/// </summary>
		public void calc()
		{
			if (CalcOK)
			{
				try
				{
					booNRM = false;
					// A single NRM item anywhere in the file switches the whole run to the
					// no-raw-score path.
					for (int i = 0; i < intAllItemNum; i++)
					{
						if (strModel[i] == "NRM")
						{
							booNRM = true;
						}
					}
					dblTheta = new double[intSubNum];
					dblSE = new double[intSubNum];
					intRawScore = new int[intSubNum];
					MaxScore = new int[intSubNum];
					int NumPV = 0;
					// The SD boxes are squared into MAPVar so that the later formulas work with a
					// variance.
					if (MethodBox.Text == "MAP")
					{
						MAPMean = Convert.ToDouble(MAPMeanBox.Text);
						MAPVar = Convert.ToDouble(MAPSDBox.Text);
						MAPVar = MAPVar * MAPVar;
					}
					if (MethodBox.Text == "Plausible Value")
					{
						MAPMean = Convert.ToDouble(PVMeanBox.Text);
						MAPVar = Convert.ToDouble(PVSDBox.Text);
						MAPVar = MAPVar * MAPVar;
					}
					// EAP and plausible values both need quadrature points; a missing file makes
					// ReadPreDist clear CalcOK, and calc returns.
					if (MethodBox.Text == "EAP" || MethodBox.Text == "Plausible Value")
					{
						ReadPreDist();
						if (!CalcOK)
						{
							return;
						}
					}
					if (MethodBox.Text == "Plausible Value")
					{
						NumPV = Convert.ToInt32(NumPVBox.Text);
						dblPV = new double[intSubNum, NumPV];
						for (int j = 0; j < dblPreDist.Length; j++)
						{
							// Rescales the points read from the file by the PV SD and mean. For
							// example, a point at 1 with mean 0.5 and SD 2 becomes 2.5. The
							// weights are left unchanged.
							dblPreDist[j] = dblPreDist[j] * Math.Sqrt(MAPVar) + MAPMean;
						}
						rndx = 123456789;
						rndy = 362436069;
						rndz = 521288629;
						rndt = 0;
						// The seed options set w: a tick-based value, or one of three fixed values
						// that make the draws repeatable.
						if (this.Random.IsChecked == true)
						{
							rndw = System.Environment.TickCount * System.Environment.TickCount;
						}
						else if (this.AllOne.IsChecked == true)
						{
							rndw = 111111111;
						}
						else if (this.AllNine.IsChecked == true)
						{
							rndw = 999999999;
						}
						else if (this.Order.IsChecked == true)
						{
							rndw = 123456789;
						}
					}
					// Population estimation: counts valid responses per item, builds a uniform
					// starting grid, alternates E_step and M_step, and then reports the mean and
					// SD of the estimated distribution.
					if (MethodBox.Text == "Population")
					{
						intSubNumJ = new int[intAllItemNum];
						double dblMean;
						double dblVariance;
						for (int i = 0; i < intSubNum; i++)
						{
							for (int j = 0; j < intAllItemNum; j++)
							{
								if (intData[i, j] != 999 && intUseItem[j] != 0)
								{
									intSubNumJ[j]++;
								}
							}
						}
						intNQuadNum = Convert.ToInt32(UniQuadBox.Text);
						dblNPreDist = new double[intNQuadNum];
						dblNPreDistP = new double[intNQuadNum];
						for (int i = 0; i < intNQuadNum; i++)
						{
							if (i == 0)
							{
								dblNPreDist[0] = Convert.ToDouble(UniStartBox.Text);
							}
							else
							{
								// Each point adds (end - start)/(points - 1) to the one before.
								// For example, start -4, end 4 and 9 points give a step of 1 and
								// points -4 to 4, each with weight 1/9.
								dblNPreDist[i] = dblNPreDist[i - 1] + (Convert.ToDouble(UniEndBox.Text) - Convert.ToDouble(UniStartBox.Text)) / Convert.ToDouble(intNQuadNum - 1);
							}
							dblNPreDistP[i] = 1.0 / Convert.ToDouble(intNQuadNum);
						}
						StatusBox.Text += "\r\n\r\n";
						if (intLang == 0)
						{
							StatusBox.Text += "Estimate Population !\r\n";
						}
						else
						{
							StatusBox.Text += "事前分布を推定！\r\n";
						}
						StatusBox.ScrollToEnd();
						StatusBox.Text += "\r\n";
						// kijun_All starts at 1 so the loop runs at least once. It is reset to 0
						// before each pass, and M_step raises it to the largest weight change; the
						// loop ends below 0.001 or after 100 passes.
						kijun_All = 1;
						times_All = 0;
						while (kijun_All > 0.001 && times_All < 100)
						{
							kijun_All = 0;
							times_All++;
							E_step();
							M_step();
						}
						// Mean is the sum of point times weight; the SD is the square root of the
						// weighted mean of squares minus the squared mean.
						dblMean = 0.0;
						dblVariance = 0;
						for (int k = 0; k < intNQuadNum; k++)
						{
							dblMean += dblNPreDist[k] * dblNPreDistP[k];
							dblVariance += dblNPreDist[k] * dblNPreDist[k] * dblNPreDistP[k];
						}
						dblVariance -= (dblMean * dblMean);
						dblVariance = Math.Sqrt(dblVariance);
						dblPOPmean = dblMean;
						dblPOPsd = dblVariance;
					}
					else
					{
						for (int i = 0; i < intSubNum; i++)
						{
							double dblTheta1 = 0;
							double dblThetaStart = MinTheta;
							double dblThetaEnd = MaxTheta;
							double dblDY = 0.0;
							double dblDDY = 0;
							double dblVariance = 0.0;
							MaxScore[i] = 0;
							int intRS = 0;
							int intRScheck = 0;
							// The raw score sums stored categories, plus 1 per item when the data
							// minimum is 1, and MaxScore sums the highest category of each item.
							// intRScheck counts those items so that an all-lowest record can be
							// detected: for three items answered "1,1,1" with minimum 1, intRS = 3
							// = intRScheck.
							if (booNRM == false)
							{
								for (int j = 0; j < intAllItemNum; j++)
								{
									if (intData[i, j] != 999 && intUseItem[j] != 0)
									{
										if (Combo01Box.Text == "1")
										{
											intRS += intData[i, j] + 1;
											// A logistic item has one difficulty, so it adds 1 to
											// MaxScore, or 2 when the data minimum is 1, which
											// matches the shifted raw score.
											MaxScore[i] += dblParaB[j].Length + 1;
											intRScheck++;
										}
										else
										{
											intRS += intData[i, j];
											MaxScore[i] += dblParaB[j].Length;
										}
									}
								}
								intRawScore[i] = intRS;
							}
							// An examinee with no answered, used item gets 999 for both theta and
							// SE.
							if (MaxScore[i] == 0 && booNRM == false)
							{
								dblTheta[i] = 999;
								dblSE[i] = 999;
							}
							else
							{
								// Plausible values. Bisection first finds the posterior mode; the
								// code then computes the marginal likelihood over the rescaled
								// quadrature points and draws NumPV values by rejection sampling.
								// The density at the mode, scaled by random draws, serves as the
								// acceptance ceiling.
								if (MethodBox.Text == "Plausible Value")
								{
									double dblcf;
									double dblcp;
									double dblp_kTheta;
									int ipv;
									double dblTheta2;
									double dbluk;
									int rnd_loop;
									double dblmakeP;
									// Bisects from MinTheta to MaxTheta until the interval is
									// under 0.0001 wide, moving the lower bound up while the
									// log-posterior slope is positive.
									while (dblThetaStart + 0.0001 < dblThetaEnd)
									{
										dblTheta1 = (dblThetaStart + dblThetaEnd) / 2.0;
										dblDY = 0.0;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intData[i, j] != 999 && intUseItem[j] != 0)
											{
												double dblTest = 0.0;
												if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
												{
													dblTest = dbl3P(dblTheta1, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
													// Slope of the 3PL log-likelihood: D·a·(x - P)·(P -
													// c)/((1 - c)·P). With c = 0 it reduces to D·a·(x -
													// P).
													dblDY += D * dblParaA[j][0] * (intData[i, j] - dblTest) * (dblTest - dblParaC[j]) / ((1.0 - dblParaC[j]) * dblTest);
												}
												else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
												{
													dblTest = dblFunctionLnP_jc(dblTheta1, j, intData[i, j]);
													dblDY += dblTest;
												}
												else if (strModel[j] == "NRM")
												{
													dblTest = dblFunctionLnP_jcNRM(dblTheta1, j, intData[i, j]);
													dblDY += dblTest;
												}
											}
										}
										// Adds the slope of the normal prior's log density,
										// -(theta - mean)/variance.
										dblDY = dblDY - (dblTheta1 - MAPMean) / MAPVar;
										if (dblDY != 0)
										{
											if (dblDY > 0)
											{
												dblThetaStart = dblTheta1;
											}
											else if (dblDY < 0)
											{
												dblThetaEnd = dblTheta1;
											}
										}
									}
									// Marginal likelihood: for each quadrature point the
									// likelihood of the response pattern is built as a sum of
									// logs, exponentiated, weighted, and summed into dblcf.
									dblcf = 0.0;
									for (int k = 0; k < dblPreDistP.Length; k++)
									{
										dblcp = 0;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intData[i, j] != 999 && intUseItem[j] != 0)
											{
												dblp_kTheta = 0.0;
												if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
												{
													dblp_kTheta = dbl3P(dblPreDist[k], dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
													if (intData[i, j] == 0)
													{
														dblp_kTheta = 1 - dblp_kTheta;
													}
												}
												else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
												{
													dblp_kTheta = dblP_jc(dblPreDist[k], j, intData[i, j]);
												}
												else if (strModel[j] == "NRM")
												{
													dblp_kTheta = dblP_jcNRM(dblPreDist[k], j, intData[i, j]);
												}
												dblcp += Math.Log(dblp_kTheta);
											}
										}
										dblcf += Math.Exp(dblcp) * dblPreDistP[k];
									}
									// dblDY and dblThetaStart are reused here, for the
									// log-likelihood at the mode and then for the posterior
									// density at the mode.
									dblDY = 0;
									dblThetaStart = 0.0;
									for (int j = 0; j < intAllItemNum; j++)
									{
										if (intData[i, j] != 999 && intUseItem[j] != 0)
										{
											double dblTest = 0.0;
											if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
											{
												dblTest = dbl3P(dblTheta1, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
												if (intData[i, j] == 0)
												{
													dblTest = 1 - dblTest;
												}
											}
											else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
											{
												dblTest = dblP_jc(dblTheta1, j, intData[i, j]);
											}
											else if (strModel[j] == "NRM")
											{
												dblTest = dblP_jcNRM(dblTheta1, j, intData[i, j]);
											}
											dblDY += Math.Log(dblTest);
										}
									}
									// Posterior density at the mode: likelihood times normal prior
									// density, divided by the marginal sum.
									dblThetaStart = Math.Exp(dblDY) * dnorm(dblTheta1, MAPMean, MAPVar) / dblcf;
									ipv = 0;
									dblTheta2 = 0.0;
									dbluk = 0.0;
									rnd_loop = 0;
									dblmakeP = 0.0;
									// Draws until NumPV values are accepted or 10000 candidates
									// have been tried; any slot still unfilled keeps 0.
									while (ipv < NumPV)
									{
										rnd_loop++;
										if (rnd_loop > 10000)
										{
											break;
										}
										// A candidate is a generator draw scaled by 10, shifted by
										// -5 and centred on the mode.
										dblTheta2 = RndXorShift() * 10.0 - 5.0 + dblTheta1;
										// The acceptance height is a generator draw scaled by the
										// peak density.
										dbluk = RndXorShift() * dblThetaStart;
										dblDY = 0.0;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intData[i, j] != 999 && intUseItem[j] != 0)
											{
												double dblTest = 0.0;
												if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
												{
													dblTest = dbl3P(dblTheta2, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
													if (intData[i, j] == 0)
													{
														dblTest = 1 - dblTest;
													}
												}
												else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
												{
													dblTest = dblP_jc(dblTheta2, j, intData[i, j]);
												}
												else if (strModel[j] == "NRM")
												{
													dblTest = dblP_jcNRM(dblTheta2, j, intData[i, j]);
												}
												dblDY += Math.Log(dblTest);
											}
										}
										dblmakeP = Math.Exp(dblDY) * dnorm(dblTheta2, MAPMean, MAPVar) / dblcf;
										// The candidate is kept when the height falls at or below
										// the posterior density there.
										if (dbluk <= dblmakeP)
										{
											dblPV[i, ipv] = dblTheta2;
											ipv++;
										}
									}
								}
								else if (MethodBox.Text == "EAP")
								{
									// EAP: the posterior mean over the quadrature points, with the
									// square root of the posterior variance as SE.
									dblTheta1 = 0.0;
									double dblLik;
									double dblDenom;
									double dblNumer;
									dblLik = dblDenom = dblNumer = 0.0;
									// Keeps each point's plain likelihood so the variance pass can
									// reuse it without recomputing.
									double[] varCheck = new double[intQuadNum];
									for (int k = 0; k < intQuadNum; k++)
									{
										dblLik = 1.0;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intData[i, j] != 999 && intUseItem[j] != 0)
											{
												double dblPc = 0.0;
												if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
												{
													dblPc = dbl3P(dblPreDist[k], dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
													if (intData[i, j] == 0)
													{
														dblPc = 1.0 - dblPc;
													}
												}
												else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
												{
													dblPc = dblP_jc(dblPreDist[k], j, intData[i, j]);
												}
												else if (strModel[j] == "NRM")
												{
													dblPc = dblP_jcNRM(dblPreDist[k], j, intData[i, j]);
												}
												dblLik *= dblPc;
											}
										}
										varCheck[k] = dblLik;
										// Weighting by the prior gives the denominator term, and
										// multiplying that by the point gives the numerator term
										// of the posterior mean.
										dblLik *= dblPreDistP[k];
										dblDenom += dblLik;
										dblLik *= dblPreDist[k];
										dblNumer += dblLik;
									}
									dblTheta1 = dblNumer / dblDenom;
									dblNumer = 0.0;
									// Posterior variance: the sum of likelihood × weight × (point
									// - mean)², divided by the same denominator.
									for (int j = 0; j < intQuadNum; j++)
									{
										varCheck[j] *= dblPreDistP[j] * Math.Pow((dblPreDist[j] - dblTheta1), 2);
										dblNumer += varCheck[j];
									}
									dblDDY = dblNumer / dblDenom;
									dblDDY = Math.Sqrt(dblDDY);
									dblTheta[i] = dblTheta1;
									dblSE[i] = dblDDY;
								}
								else
								{
									// MLE with an all-lowest or all-highest pattern has no finite
									// maximum. A correction is tried only when every used item is
									// 1PL or 2PL and the checkbox is set; otherwise the examinee
									// gets 999.
									if (MethodBox.Text == "MLE" && (intRS == intRScheck || intRS == MaxScore[i]) && booNRM == false)
									{
										bool booModelCheck = true;
										bool booFZDone = false;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intUseItem[j] != 0 && (strModel[j] != "1PL" && strModel[j] != "2PL"))
											{
												booModelCheck = false;
											}
										}
										if (booModelCheck == true)
										{
											System.Nullable<bool> booFZ = MLEFullZeroCheck.IsChecked;
											if (booFZ.Value == true)
											{
												// Picks the answered item with the smallest nonzero
												// slope. Its response is then counted as half right
												// and half wrong, which gives the likelihood a
												// finite peak.
												int ItemNo = 0;
												double ItemVar = 9999999999.0;
												for (int j = 0; j < intAllItemNum; j++)
												{
													if (dblParaA[j][0] != 0 && intUseItem[j] != 0 && intData[i, j] != 999 && dblParaA[j][0] < ItemVar)
													{
														ItemNo = j;
														ItemVar = dblParaA[j][0];
													}
												}
												// Coarse search: the log-likelihood, with the chosen
												// item at 0.5, is evaluated from MinTheta in 0.2
												// steps up to MaxTheta, and the best point is kept.
												// On ties the later point wins because of >=.
												dblThetaStart = MinTheta;
												double dblThetaA = dblThetaStart;
												double dblL = 0.0;
												double dblP = 0.0;
												for (int j = 0; j < intAllItemNum; j++)
												{
													if (intData[i, j] != 999 && intUseItem[j] != 0)
													{
														if (j == ItemNo)
														{
															dblP = 0.0;
															dblP = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
															dblL += 0.5 * Math.Log(dblP) + 0.5 * Math.Log(1.0 - dblP);
														}
														else
														{
															double dblP1 = 0.0;
															dblP1 = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
															dblL += (intData[i, j] * Math.Log(dblP1)) + ((1 - intData[i, j]) * Math.Log(1.0 - dblP1));
														}
													}
												}
												double dblMax = 0.0;
												while (dblThetaA < dblThetaEnd)
												{
													dblThetaA += 0.2;
													dblMax = 0.0;
													for (int j = 0; j < intAllItemNum; j++)
													{
														if (intData[i, j] != 999 && intUseItem[j] != 0)
														{
															if (j == ItemNo)
															{
																double dblP1 = 0.0;
																dblP1 = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
																dblMax += 0.5 * Math.Log(dblP1) + 0.5 * Math.Log(1.0 - dblP1);
															}
															else
															{
																double dblP2 = 0.0;
																dblP2 = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
																dblMax += (intData[i, j] * Math.Log(dblP2)) + ((1 - intData[i, j]) * Math.Log(1.0 - dblP2));
															}
														}
													}
													if (dblMax >= dblL)
													{
														dblThetaStart = dblThetaA;
														dblL = dblMax;
													}
												}
												// Brackets the best grid point by ±0.2. Bisecting a
												// 0.4-wide interval to under 0.00001 takes 16
												// halvings.
												dblThetaEnd = dblThetaStart + 0.2;
												dblThetaStart = dblThetaStart - 0.2;
												int intC1 = 0;
												int intC2 = 0;
												while (dblThetaStart + 0.00001 < dblThetaEnd)
												{
													dblTheta1 = (dblThetaStart + dblThetaEnd) / 2.0;
													dblDY = 0.0;
													for (int j = 0; j < intAllItemNum; j++)
													{
														if (intData[i, j] != 999 && intUseItem[j] != 0)
														{
															double dblTest = 0.0;
															dblTest = dbl3P(dblTheta1, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
															if (j == ItemNo)
															{
																// For 1PL/2PL the slope term is D·a·(x - P), with x
																// replaced by 0.5 for the chosen item.
																dblDY += D * dblParaA[j][0] * ((0.5) - dblTest);
															}
															else
															{
																dblDY += D * dblParaA[j][0] * (intData[i, j] - dblTest);
															}
														}
													}
													// An exact zero slope collapses both bounds onto the
													// midpoint, which ends the loop, and counts as a
													// move of both bounds.
													if (dblDY == 0)
													{
														dblThetaStart = dblTheta1;
														dblThetaEnd = dblTheta1;
														intC1++;
														intC2++;
													}
													else
													{
														if (dblDY > 0)
														{
															dblThetaStart = dblTheta1;
															intC1++;
														}
														if (dblDY < 0)
														{
															dblThetaEnd = dblTheta1;
															intC2++;
														}
													}
												}
												// SE comes from the 2PL information, the sum of
												// D²·a²·P·(1 - P), without the lower asymptote.
												for (int j = 0; j < intAllItemNum; j++)
												{
													if (intData[i, j] != 999 && intUseItem[j] != 0)
													{
														dblP = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (dblTheta1 - dblParaB[j][0])));
														dblVariance += D * D * dblParaA[j][0] * dblParaA[j][0] * dblP * (1.0 - dblP);
													}
												}
												dblVariance = 1.0 / dblVariance;
												dblVariance = Math.Sqrt(dblVariance);
												dblTheta[i] = dblTheta1;
												// If one bound never moved, the root lies at or
												// beyond the edge of the bracket, and the examinee
												// gets 999 instead of a boundary value.
												if (intC1 == 0 || intC2 == 0)
												{
													dblTheta[i] = 999;
													dblSE[i] = 999;
												}
												else
												{
													dblSE[i] = dblVariance;
												}
												booFZDone = true;
											}
										}
										if (booFZDone == false)
										{
											dblTheta[i] = 999;
											dblSE[i] = 999;
										}
									}
									else
									{
										// Normal path, used for MAP, for MLE with a non-extreme
										// score, and for any run with NRM items.
										bool booUseOnlyLogistic = true;
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intUseItem[j] != 0 && (strModel[j] != "1PL" && strModel[j] != "2PL" && strModel[j] != "3PL"))
											{
												booUseOnlyLogistic = false;
											}
										}
										// The coarse grid search runs only for MLE with logistic
										// items alone. Otherwise bisection covers the whole
										// MinTheta to MaxTheta range, which takes 21 halvings from
										// -10..10 down to under 0.00001.
										if (MethodBox.Text == "MLE" && booUseOnlyLogistic == true && intRS != intRScheck && intRS != MaxScore[i])
										{
											dblThetaStart = MinTheta;
											double dblThetaA = dblThetaStart;
											double dblL = 0.0;
											for (int j = 0; j < intAllItemNum; j++)
											{
												if (intData[i, j] != 999 && intUseItem[j] != 0)
												{
													double dblP2 = 0.0;
													if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
													{
														dblP2 = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
														dblL += (intData[i, j] * Math.Log(dblP2)) + ((1 - intData[i, j]) * Math.Log(1.0 - dblP2));
													}
													else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
													{
														dblP2 = dblP_jc(dblThetaA, j, intData[i, j]);
														dblL += Math.Log(dblP2);
													}
													else if (strModel[j] == "NRM")
													{
														dblP2 = dblP_jcNRM(dblThetaA, j, intData[i, j]);
														dblL += Math.Log(dblP2);
													}
												}
											}
											double dblMax = 0.0;
											while (dblThetaA < dblThetaEnd)
											{
												dblThetaA += 0.2;
												dblMax = 0.0;
												for (int j = 0; j < intAllItemNum; j++)
												{
													if (intData[i, j] != 999 && intUseItem[j] != 0)
													{
														double dblP2 = 0.0;
														if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
														{
															dblP2 = dbl3P(dblThetaA, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
															dblMax += (intData[i, j] * Math.Log(dblP2)) + ((1 - intData[i, j]) * Math.Log(1.0 - dblP2));
														}
														else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
														{
															dblP2 = dblP_jc(dblThetaA, j, intData[i, j]);
															dblMax += Math.Log(dblP2);
														}
														else if (strModel[j] == "NRM")
														{
															dblP2 = dblP_jcNRM(dblThetaA, j, intData[i, j]);
															dblMax += Math.Log(dblP2);
														}
													}
												}
												if (dblMax >= dblL)
												{
													dblThetaStart = dblThetaA;
													dblL = dblMax;
												}
											}
											dblThetaEnd = dblThetaStart + 0.2;
											dblThetaStart = dblThetaStart - 0.2;
										}
										// These counters work as in the full/zero branch: a bound
										// that never moves marks the result as 999.
										int intC1B = 0;
										int intC2B = 0;
										while (dblThetaStart + 0.00001 < dblThetaEnd)
										{
											dblTheta1 = (dblThetaStart + dblThetaEnd) / 2.0;
											dblDY = 0.0;
											for (int j = 0; j < intAllItemNum; j++)
											{
												if (intData[i, j] != 999 && intUseItem[j] != 0)
												{
													double dblTest = 0.0;
													if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
													{
														dblTest = dbl3P(dblTheta1, dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
														dblDY += D * dblParaA[j][0] * (intData[i, j] - dblTest) * (dblTest - dblParaC[j]) / ((1.0 - dblParaC[j]) * dblTest);
													}
													else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
													{
														// For graded and NRM items the helper returns the
														// slope of the log category probability directly.
														dblTest = dblFunctionLnP_jc(dblTheta1, j, intData[i, j]);
														dblDY += dblTest;
													}
													else if (strModel[j] == "NRM")
													{
														dblTest = dblFunctionLnP_jcNRM(dblTheta1, j, intData[i, j]);
														dblDY += dblTest;
													}
												}
											}
											if (MethodBox.Text == "MAP")
											{
												// MAP adds the normal prior's log-density slope, so
												// the root is the posterior mode.
												dblDY = dblDY - (dblTheta1 - MAPMean) / MAPVar;
											}
											if (dblDY == 0)
											{
												dblThetaStart = dblTheta1;
												dblThetaEnd = dblTheta1;
												intC1B++;
												intC2B++;
											}
											else
											{
												if (dblDY > 0)
												{
													dblThetaStart = dblTheta1;
													intC1B++;
												}
												if (dblDY < 0)
												{
													dblThetaEnd = dblTheta1;
													intC2B++;
												}
											}
										}
										for (int j = 0; j < intAllItemNum; j++)
										{
											if (intData[i, j] != 999 && intUseItem[j] != 0)
											{
												if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
												{
													double dblPstar, dblP;
													// 3PL information, D²·a²·P²·(1 - P*)/P*, where P*
													// includes the asymptote and P is the plain
													// logistic.
													dblPstar = dblParaC[j] + ((1 - dblParaC[j]) / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (dblTheta1 - dblParaB[j][0]))));
													dblP = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (dblTheta1 - dblParaB[j][0])));
													dblVariance += D * D * dblParaA[j][0] * dblParaA[j][0] * dblP * dblP * (1.0 - dblPstar) / dblPstar;
												}
												else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
												{
													// Graded item information is the sum of every
													// category's contribution from dblFunctionLnDDP_jc.
													for (int k = 0; k < dblParaB[j].Length + 1; k++)
													{
														dblVariance += dblFunctionLnDDP_jc(dblTheta1, j, k);
													}
												}
												else if (strModel[j] == "NRM")
												{
													// NRM information: since dblFunctionLnDDP_jcNRM does
													// not depend on k and the probabilities sum to 1,
													// this sum equals the variance of D·a over the
													// categories.
													for (int k = 0; k < dblParaA[j].Length; k++)
													{
														dblVariance += -1 * dblFunctionLnDDP_jcNRM(dblTheta1, j, k) * dblP_jcNRM(dblTheta1, j, k);
													}
												}
											}
										}
										if (MethodBox.Text == "MAP")
										{
											// The prior adds 1/variance to the information, and
											// the SE is 1/sqrt(information).
											dblVariance += 1 / MAPVar;
										}
										dblVariance = 1.0 / dblVariance;
										dblVariance = Math.Sqrt(dblVariance);
										dblTheta[i] = dblTheta1;
										if (intC1B == 0 || intC2B == 0)
										{
											dblTheta[i] = 999;
											dblSE[i] = 999;
										}
										else
										{
											dblSE[i] = dblVariance;
										}
									}
								}
							}
							// Yields to the UI every 1000 examinees and posts progress every
							// 10000, starting with examinee 0.
							if (i % 1000 == 0)
							{
								DoEvents();
							}
							if (i % 10000 == 0)
							{
								if (intLang == 0)
								{
									StatusBox.Text += "\r\n" + i.ToString() + "completed !";
								}
								else
								{
									StatusBox.Text += "\r\n" + i.ToString() + "　人　完了!";
								}
								StatusBox.ScrollToEnd();
							}
						}
					}
					// Person fit is computed only for method indexes 0 to 2 (MLE, MAP, EAP) with
					// no NRM item, and only for examinees with a finite estimate.
					if (MethodBox.SelectedIndex < 3 && booNRM == false)
					{
						dblInFit = new double[intSubNum];
						dblInFitS = new double[intSubNum];
						dblOutFit = new double[intSubNum];
						dblOutFitS = new double[intSubNum];
						dblW = new double[intSubNum];
						dblq2 = new double[intSubNum];
						dblq = new double[intSubNum];
						int intCatNum;
						for (int i = 0; i < intSubNum; i++)
						{
							if (!double.IsNaN(dblTheta[i]) && dblTheta[i] != 999)
							{
								intCatNum = 0;
								for (int j = 0; j < intAllItemNum; j++)
								{
									if (intData[i, j] != 999 && intUseItem[j] != 0)
									{
										intCatNum++;
										// For each item: dblEx is the expected score, dblV1 the
										// variance and dblV2 the fourth central moment, all taken
										// from the model probabilities at the estimate.
										double dblEx = 0; //Expectation
										double dblV1 = 0;
										double dblV2 = 0;
										if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
										{
											double dblP = dbl3P(dblTheta[i], dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
											// A logistic item has expected score P, and its
											// variance works out to P·(1 - P).
											dblEx += 1 * dblP;
										}
										else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
										{
											for (int k = 0; k < dblParaB[j].Length + 1; k++)
											{
												dblEx += dblP_jc(dblTheta[i], j, k) * k;
											}
										}
										if (strModel[j] == "1PL" || strModel[j] == "2PL" || strModel[j] == "3PL")
										{
											double dblP = dbl3P(dblTheta[i], dblParaA[j][0], dblParaB[j][0], dblParaC[j]);
											dblV1 += ((0 - dblEx) * (0 - dblEx) * (1 - dblP)) + ((1 - dblEx) * (1 - dblEx) * dblP);
											dblV2 += (0 - dblEx) * (0 - dblEx) * (0 - dblEx) * (0 - dblEx) * (1 - dblP) + (1 - dblEx) * (1 - dblEx) * (1 - dblEx) * (1 - dblEx) * dblP;
										}
										else if (strModel[j] == "GRM" || strModel[j] == "GRMA")
										{
											for (int k = 0; k < dblParaB[j].Length + 1; k++)
											{
												dblV1 += (k - dblEx) * (k - dblEx) * dblP_jc(dblTheta[i], j, k);
												dblV2 += (k - dblEx) * (k - dblEx) * (k - dblEx) * (k - dblEx) * dblP_jc(dblTheta[i], j, k);
											}
										}
										// Outfit sums squared standardized residuals. Infit
										// multiplies each one by its variance, which leaves (x -
										// E)², so it becomes a variance-weighted sum.
										dblOutFit[i] += Math.Pow((intData[i, j] - dblEx) / Math.Sqrt(dblV1), 2);
										dblW[i] += dblV1;
										dblInFit[i] += Math.Pow((intData[i, j] - dblEx) / Math.Sqrt(dblV1), 2) * dblV1;
										// Adds each item's variance of the squared residual, V2 -
										// V1², for the spread of infit.
										dblq2[i] += dblV2 - dblV1 * dblV1;
									}
								}
								// Outfit is the mean squared standardized residual; for example,
								// residual squares 1, 0.5 and 1.5 give 1.0.
								dblOutFit[i] = dblOutFit[i] / intCatNum;
								// Standardizes outfit as (ln MS + MS - 1)·sqrt((n - 1)/8), where n
								// is the number of answered items; an MS of 1 gives 0.
								dblOutFitS[i] = ((Math.Log(dblOutFit[i]) + dblOutFit[i] - 1.0) * Math.Sqrt((intCatNum - 1.0) / 8.0));
								// Infit is the sum of squared residuals divided by the summed
								// variance.
								dblInFit[i] = dblInFit[i] / dblW[i];
								dblq2[i] = dblq2[i] / (dblW[i] * dblW[i]);
								dblq[i] = Math.Sqrt(dblq2[i]);
								// Cube-root standardization: 3/q·(MS^(1/3) - 1) + q/3, where q is
								// the square root of the summed variance of squared residuals
								// divided by the square of W.
								dblInFitS[i] = 3.0 / (dblq[i]) * (Math.Pow(dblInFit[i], (1.0 / 3.0)) - 1.0) + dblq[i] / 3.0;
							}
						}
					}
				}
				catch
				{
					CalcOK = false;
					if (intLang == 0)
					{
						MessageBox.Show("Failure !");
					}
					else
					{
						MessageBox.Show("推定失敗");
					}
				}
			}
			else
			{
				if (intLang == 0)
				{
					MessageBox.Show(this, "Failure !");
				}
				else
				{
					MessageBox.Show(this, "推定できません！");
				}
			}
		}
		/// <summary>
		/// Loads quadrature points and weights, one "point,weight" line each; any field after the
		/// second is ignored. Plausible values always read NDIST.dat from the current directory,
		/// and EAP reads the file named in its box.
		/// </summary>
		public void ReadPreDist()
		{
			string PreDistFile;
			PreDistFile = EAPDistBox.Text;
			if (MethodBox.Text == "Plausible Value")
			{
				PreDistFile = "NDIST.dat";
			}
			if (intLang == 0)
			{
				StatusBox.Text += "Prior Distribution File = " + PreDistFile + "\r\n";
			}
			else
			{
				StatusBox.Text += "事前分布ファイル　＝　" + PreDistFile + "\r\n";
			}
			StatusBox.ScrollToEnd();
			if (File.Exists(PreDistFile))
			{
				StreamReader sr = new StreamReader(PreDistFile, Encoding.GetEncoding("Shift-JIS"));
				String Line = "";
				intQuadNum = 0;
				// Counts the lines to size both arrays, then reopens the file to parse them.
				while ((Line = sr.ReadLine()) != null)
				{
					intQuadNum++;
				}
				sr.Close();
				dblPreDist = new double[intQuadNum];
				dblPreDistP = new double[intQuadNum];
				using (sr = new StreamReader(PreDistFile, Encoding.GetEncoding("Shift-JIS")))
				{
					for (int i = 0; i < intQuadNum; i++)
					{
						Line = sr.ReadLine();
						if (Line == null)break;
						int j = 0;
						string Tempst = "";
						// Scans characters up to the next comma or the end of the line, so the
						// first pass yields the point and the second the weight.
						for (int k = 1; k < 3; k++)
						{
							Tempst = "";
							while (j != Line.Length && (Line.Substring(j, 1) != ","))
							{
								Tempst += Line.Substring(j, 1);
								j++;
							}
							j++;
							switch (k)
							{
								case 1:
									dblPreDist[i] = Convert.ToDouble(Tempst);
									break;
								case 2:
									dblPreDistP[i] = Convert.ToDouble(Tempst);
									break;
								default:
									break;
							}
						}
					}
				}
				if (intLang == 0)
				{
					StatusBox.Text += "Number of quadrature points = " + intQuadNum.ToString() + "\r\n";
				}
				else
				{
					StatusBox.Text += "分割数は　" + intQuadNum.ToString() + "でした．\r\n";
				}
				StatusBox.Text += "\r\n";
			}
			else
			{
				if (intLang == 0)
				{
					MessageBox.Show(this, "No Prior Distribution File !");
				}
				else
				{
					MessageBox.Show(this, "事前分布ファイルが見つかりません！");
				}
				// A missing file clears CalcOK, and calc then returns without estimating.
				CalcOK = false;
			}
		}
		/// <summary>
		/// Three-parameter logistic: c + (1 - c)/(1 + exp(-D·a·(theta - b))). With c = 0 it is the
		/// two-parameter form, and at theta = b it gives c + (1 - c)/2.
		/// </summary>
		public double dbl3P(double theta, double a, double b, double c)
		{
			return c + (1 - c) * (1 / (1 + Math.Exp(-1 * D * (a * (theta - (b))))));
		}
		/// <summary>
		/// Graded category probability, from the upper and lower boundary curves: category 0 is 1
		/// minus the first boundary, the top category (index = threshold count) is the last
		/// boundary, and a middle category is the difference between its two neighbouring
		/// boundaries.
		/// </summary>
		public double dblP_jc(double theta, int j, int c)
		{
			double value;
			if (c == 0)
			{
				value = 1 - 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
			}
			else if (c == dblParaB[j].Length)
			{
				value = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
			}
			else
			{
				value = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1]))) - 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
			}
			return value;
		}
		/// <summary>
		/// Derivative of ln P for a graded category: D·a·(W2 - W1)/P, where W = P*(1 - P*) for the
		/// lower (P2) and upper (P1) boundary. The end categories fix P2 at 1 or P1 at 0, which
		/// makes their W zero.
		/// </summary>
		public double dblFunctionLnP_jc(double theta, int j, int c)
		{
			double dblReturn = 0;
			double dblP = 0;
			double dblP1 = 0;
			double dblP2 = 0;
			dblP = dblP_jc(theta, j, c);
			if (c == 0)
			{
				dblP1 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
				dblP2 = 1;
			}
			else if (c == dblParaB[j].Length)
			{
				dblP1 = 0;
				dblP2 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
			}
			else
			{
				dblP1 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
				dblP2 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
			}
			dblReturn = 1.0 / dblP * D * dblParaA[j][0] * ((dblP2 * (1.0 - dblP2)) - (dblP1 * (1.0 - dblP1)));
			return dblReturn;
		}
		/// <summary>
		/// Information contribution of one graded category, D²·a²·(W2 - W1)²/P; summing it over all
		/// categories gives the item information used in calc.
		/// </summary>
		public double dblFunctionLnDDP_jc(double theta, int j, int c)
		{
			double dblReturn = 0;
			double dblP = 0;
			double dblP1 = 0;
			double dblP2 = 0;
			dblP = dblP_jc(theta, j, c);
			if (c == 0)
			{
				dblP1 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
				dblP2 = 1;
			}
			else if (c == dblParaB[j].Length)
			{
				dblP1 = 0;
				dblP2 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
			}
			else
			{
				dblP1 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c])));
				dblP2 = 1 / (1 + Math.Exp(-1 * D * dblParaA[j][0] * (theta - dblParaB[j][c - 1])));
			}
			dblReturn = 1.0 * (-1 * D) * (-1 * D) * dblParaA[j][0] * dblParaA[j][0] * (1.0 / dblP) * ((dblP2 * (1.0 - dblP2)) - (dblP1 * (1.0 - dblP1))) * ((dblP2 * (1.0 - dblP2)) - (dblP1 * (1.0 - dblP1)));
			return dblReturn;
		}
		/// <summary>
		/// NRM category probability, exp(D·a_c·theta + b_c) divided by the sum over all categories.
		/// For example, slopes (0, 1), intercepts (0, 0) and theta 0 give 0.5 each.
		/// </summary>
		public double dblP_jcNRM(double theta, int j, int c)
		{
			double dblReturn = 0;
			for (int k = 0; k < dblParaA[j].Length; k++)
			{
				dblReturn += Math.Exp(D * dblParaA[j][k] * theta + dblParaB[j][k]);
			}
			dblReturn = Math.Exp(D * dblParaA[j][c] * theta + dblParaB[j][c]) / dblReturn;
			return dblReturn;
		}
		/// <summary>
		/// Derivative of ln P for an NRM category: that category's D·a minus the
		/// probability-weighted mean of D·a over the categories.
		/// </summary>
		public double dblFunctionLnP_jcNRM(double theta, int j, int c)
		{
			double P = 0;
			dblP_jcNRM(theta, j, c);
			for (int k = 0; k < dblParaA[j].Length; k++)
			{
				P += D * dblParaA[j][k] * dblP_jcNRM(theta, j, k);
			}
			return D * dblParaA[j][c] - P;
		}
		/// <summary>
		/// Second derivative of ln P for NRM, (mean of D·a)² - mean of (D·a)²; it is the same for
		/// every category c.
		/// </summary>
		public double dblFunctionLnDDP_jcNRM(double theta, int j, int c)
		{
			double P = 0;
			double WP = 0;
			double WWP = 0;
			for (int k = 0; k < dblParaA[j].Length; k++)
			{
				P = dblP_jcNRM(theta, j, k);
				WP += D * dblParaA[j][k] * P;
				WWP += D * dblParaA[j][k] * D * dblParaA[j][k] * P;
			}
			return WP * WP - WWP;
		}
		/// <summary>
		/// E step: tabulates every item's category probabilities at each grid point, then spreads
		/// each examinee's normalized posterior over the points into r_jkc under the category they
		/// chose. It sums these into n_jk and shows -2 log-likelihood.
		/// </summary>
		public void E_step()
		{
			double dblLogarithmOfLikelihood = 0;
			n_jk = new double[intAllItemNum, intNQuadNum];
			r_jkc = new double[intAllItemNum, intNQuadNum][];
			// The per-point category arrays have one slot per NRM category, or threshold count + 1
			// for other models; a 3PL item therefore gets two slots.
			double[,][] P = new double[intAllItemNum, intNQuadNum][];
			for (int j = 0; j < intAllItemNum; j++)
			{
				for (int k = 0; k < intNQuadNum; k++)
				{
					if (strModel[j] == "NRM")
					{
						r_jkc[j, k] = new double[dblParaB[j].Length];
						P[j, k] = new double[dblParaB[j].Length];
					}
					else
					{
						r_jkc[j, k] = new double[dblParaB[j].Length + 1];
						P[j, k] = new double[dblParaB[j].Length + 1];
					}
				}
			}
			double[] Pstar = new double[intNQuadNum];
			double[] LLE = new double[intNQuadNum];
			double SumOfLLE = 0;
			for (int k = 0; k < intNQuadNum; k++)
			{
				for (int i = 0; i < intAllItemNum; i++)
				{
					int intrj = 0;
					if (strModel[i] == "NRM")
					{
						intrj = dblParaB[i].Length;
					}
					else
					{
						intrj = dblParaB[i].Length + 1;
					}
					for (int j = 0; j < intrj; j++)
					{
						if (intUseItem[i] != 0)
						{
							if (strModel[i] == "1PL" || strModel[i] == "2PL" || strModel[i] == "3PL")
							{
								// Logistic items store the wrong-answer probability in slot 0 and
								// the right-answer probability in slot 1, so a stored response of
								// 0 or 1 indexes them directly.
								if (j == 0)
								{
									P[i, k][j] = 1 - dbl3P(dblNPreDist[k], dblParaA[i][0], dblParaB[i][0], dblParaC[i]);
								}
								else
								{
									P[i, k][j] = dbl3P(dblNPreDist[k], dblParaA[i][0], dblParaB[i][0], dblParaC[i]);
								}	
							}
							else if (strModel[i] == "GRM" || strModel[i] == "GRMA")
							{
								P[i, k][j] = dblP_jc(dblNPreDist[k], i, j);
							}
							else if (strModel[i] == "NRM")
							{
								P[i, k][j] = dblP_jcNRM(dblNPreDist[k], i, j);
							}
						}
					}
				}
			}
			for (int s = 0; s < intSubNum; s++)
			{
				SumOfLLE = 0.0;
				for (int k = 0; k < intNQuadNum; k++)
				{
					Pstar[k] = 1.0;
					for (int i = 0; i < intAllItemNum; i++)
					{
						if (intUseItem[i] != 0 && intData[s, i] != 999)
						{
							// Multiplies the probabilities of the observed categories; a response
							// larger than the slots available throws, which calc catches as a
							// failure.
							Pstar[k] = Pstar[k] * P[i, k][intData[s, i]];
						}
					}
					LLE[k] = dblNPreDistP[k] * Pstar[k];
					SumOfLLE += LLE[k];
				}
				for (int k = 0; k < intNQuadNum; k++)
				{
					for (int i = 0; i < intAllItemNum; i++)
					{
						// An examinee whose weighted likelihood sums to 0 is skipped, which avoids
						// dividing by zero.
						if (intUseItem[i] != 0 && intData[s, i] != 999 && SumOfLLE != 0.0)
						{
							r_jkc[i, k][intData[s, i]] += LLE[k] / SumOfLLE;
						}
					}
				}
				if (SumOfLLE != 0.0)
				{
					dblLogarithmOfLikelihood += Math.Log(SumOfLLE);
				}
			}
			dblLogarithmOfLikelihood = -2.0 * dblLogarithmOfLikelihood;
			// n_jk is the expected number of examinees at point k among those who answered item j.
			// Its sum over k equals intSubNumJ[j] whenever no examinee was skipped.
			for (int j = 0; j < intAllItemNum; j++)
			{
				for (int k = 0; k < intNQuadNum; k++)
				{
					int rj = 0;
					if (strModel[j] == "NRM")
					{
						rj = dblParaB[j].Length;
					}
					else
					{
						rj = dblParaB[j].Length + 1;
					}
					for (int i = 0; i < rj; i++)
					{
						n_jk[j, k] += r_jkc[j, k][i];
					}
				}
			}
			DoEvents();
			if (intLang == 0)
			{
				StatusBox.Text += times_All.ToString() + " times -2LogLikelihood = " + dblLogarithmOfLikelihood.ToString() + "\r\n";
				StatusBox.Text += times_All.ToString() + " times E-step End\r\n";
			}
			else
			{
				StatusBox.Text += times_All.ToString() + "回目 -2LogLikelihood = " + dblLogarithmOfLikelihood.ToString() + "\r\n";
				StatusBox.Text += times_All.ToString() + "回目 E-step 終了\r\n";
			}
			StatusBox.ScrollToEnd();
		}
		/// <summary>
		/// M step: each grid weight becomes the average, over used items, of that item's expected
		/// share at the point. It records the largest change in kijun_All for the stopping rule.
		/// </summary>
		public void M_step()
		{
			for (int k = 0; k < intNQuadNum; k++)
			{
				int intNoRS = 0;
				double dblKeep = dblNPreDistP[k];
				dblNPreDistP[k] = 0.0;
				for (int j = 0; j < intAllItemNum; j++)
				{
					if (intUseItem[j] == 0)
					{
						intNoRS++;
					}
					else
					{
						// For example, 30 expected of 200 respondents at a point gives 0.15 for
						// that item.
						dblNPreDistP[k] += n_jk[j, k] / intSubNumJ[j];
					}
				}
				// Divides by the number of used items to average the per-item shares.
				dblNPreDistP[k] = dblNPreDistP[k] / (intAllItemNum - intNoRS);
				if (Math.Abs(dblNPreDistP[k] - dblKeep) > kijun_All)
				{
					kijun_All = Math.Abs(dblNPreDistP[k] - dblKeep);
				}
			}
			DoEvents();
			if (intLang == 0)
			{
				StatusBox.Text += times_All.ToString() + " times M-step End\r\n";
				StatusBox.Text += "  Max Change = " + kijun_All.ToString() + "\r\n";
			}
			else
			{
				StatusBox.Text += times_All.ToString() + "回目 M-step 終了\r\n";
				StatusBox.Text += "　　パラメタの最大変化　" + kijun_All.ToString() + "\r\n";
			}
			StatusBox.Text += "\r\n";
			StatusBox.ScrollToEnd();
		}
		/// <summary>
		/// Normal density with s as the variance: 1/sqrt(2πs)·exp(-(z - m)²/(2s)). calc passes
		/// MAPVar, which is already squared.
		/// </summary>
		public double dnorm(double z, double m, double s)
		{
			return 1.0 / Math.Sqrt(2.0 * Math.PI * s) * Math.Exp(-1.0 * (z - m) * (z - m) / (2.0 * s));
		}
		/// <summary>
		/// Xorshift step: shifts the four words along and mixes the old x and w into the new w. It
		/// returns the new w word divided by int.MaxValue.
		/// </summary>
		public double RndXorShift()
		{
			rndt = rndx ^ (rndx << 11);
			rndx = rndy;
			rndy = rndz;
			rndz = rndw;
			rndw = rndw ^ (rndw >> 19) ^ (rndt ^ (rndt >> 8));
			return rndw / 2147483647.0;
		}
		/// <summary>
		/// Writes results as Shift-JIS text with fixed-width fields. Population writes its mean, SD
		/// and grid table, PV writes the ID and every draw, and the other methods write one row per
		/// examinee; it does nothing when CalcOK is false.
		/// </summary>
		public void OutPut_File()
		{
			if (!CalcOK)
			{
				return;
			}
			if (MethodBox.SelectedIndex == 3)
			{
				string OneData = "";
				using (StreamWriter sw = new StreamWriter(OutBox.Text, false, Encoding.GetEncoding("Shift-JIS")))
				{
					if (intLang == 0)
					{
						sw.Write("[Result]\r\n");
						sw.Write("\r\n");
						sw.Write("Mean      ," + String.Format("{0,10:f5}", dblPOPmean));
						sw.Write("\r\n");
						sw.Write("SD        ," + String.Format("{0,10:f5}", dblPOPsd));
						sw.Write("\r\n");
						sw.Write("\r\n");
						sw.Write("     theta,       prob.\r\n");
					}
					else
					{
						sw.Write("母集団分布推定結果\r\n");
						sw.Write("\r\n");
						sw.Write("平均      ," + String.Format("{0,10:f5}", dblPOPmean));
						sw.Write("\r\n");
						sw.Write("標準偏差  ," + String.Format("{0,10:f5}", dblPOPsd));
						sw.Write("\r\n");
						sw.Write("\r\n");
						sw.Write("      θ値,      確率 \n");
					}
					for (int k = 0; k < intNQuadNum; k++)
					{
						OneData = String.Format("{0,10:f5}", dblNPreDist[k]) + "," + String.Format("{0,10:f10}", dblNPreDistP[k]);
						sw.Write(OneData + "\r\n");
					}
				}
			}
			else if (MethodBox.SelectedIndex == 4)
			{
				using (StreamWriter sw = new StreamWriter(OutBox.Text, false, Encoding.GetEncoding("Shift-JIS")))
				{
					int IDNum = Convert.ToInt32(IDNumBox.Text);
					string OneData = "";
					int NumPV;
					// Pads the quoted four-character ID header to the ID width; for example, IDNum
					// 8 adds 4 spaces so the header lines up with eight-character IDs.
					for (int i = 0; i < IDNum - 4; i++)
					{
						OneData += " ";
					}
					OneData += "\"ID\"";
					NumPV = Convert.ToInt32(NumPVBox.Text);
					sw.Write("{0}", OneData);
					for (int i = 0; i < NumPV; i++)
					{
						// Columns are named PV001, PV002 and so on from the 1-based draw number.
						sw.Write(",   \"PV" + String.Format("{0:000}", i + 1) + "\"");
					}
					sw.Write("\r\n");

					for (int i = 0; i < intSubNum; i++)
					{
						sw.Write(strID[i]);
						for (int j = 0; j < NumPV; j++)
						{
							sw.Write(String.Format(",{0,10:f5}", dblPV[i, j]));
						}
						sw.Write("\r\n");
					}
				}
			}
			else
			{
				using (StreamWriter sw = new StreamWriter(OutBox.Text, false, Encoding.GetEncoding("Shift-JIS")))
				{
					int IDNum = Convert.ToInt32(IDNumBox.Text);
					string OneData = "";
					for (int i = 0; i < IDNum - 4; i++)
					{
						OneData += " ";
					}
					OneData += "\"ID\"";
					// With NRM items only theta and SE are written; otherwise the raw score and
					// the four fit columns follow.
					if (booNRM)
					{
						sw.Write("{0},   \"THETA\",      \"SE\"\r\n", OneData);
					}
					else
					{
						sw.Write("{0},\"RawScore\",   \"THETA\",      \"SE\",  \"OutFit\", \"StdOFit\",   \"InFit\", \"StdIFit\"\r\n", OneData);
					}
					for (int i = 0; i < intSubNum; i++)
					{
						if (booNRM)
						{
							// A 999 or NaN theta prints NONE in every estimate column; in the
							// non-NRM layout the raw score is still printed.
							if (double.IsNaN(dblTheta[i]) || dblTheta[i] == 999)
							{
								OneData = strID[i] + ",      NONE,      NONE";
								sw.Write(OneData + "\r\n");
							}
							else
							{
								OneData = strID[i] + String.Format(",{0,10:f5},{1,10:f5}", dblTheta[i], dblSE[i]);
								sw.Write(OneData + "\r\n");
							}
						}
						else
						{
							if (double.IsNaN(dblTheta[i]) || dblTheta[i] == 999)
							{
								OneData = strID[i] + String.Format(",{0,10:d}", intRawScore[i]) + ",      NONE,      NONE,      NONE,      NONE,      NONE,      NONE";
								sw.Write(OneData + "\r\n");
							}
							else
							{
								OneData = strID[i] + String.Format(",{0,10:d},{1,10:f5},{2,10:f5},{3,10:f5},{4,10:f5},{5,10:f5},{6,10:f5}", intRawScore[i], dblTheta[i], dblSE[i], dblOutFit[i], dblOutFitS[i], dblInFit[i], dblInFitS[i]);
								sw.Write(OneData + "\r\n");
							}
						}
					}
				}
			}
		}
	}
}
