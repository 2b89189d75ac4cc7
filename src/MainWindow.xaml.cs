/*
 * Serves as the start menu: it switches its labels between English and Japanese and opens one of
 * five task windows. The language choice is kept in intLang, which each opened window receives
 * before it is shown. Every task button builds its window, makes this window its Owner and its
 * parent through setParent, hides this window, and places the new window at the same screen
 * position.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace EasyEstimation
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Language code handed to child windows: 0 for English (set in Start_Loaded and English)
        /// and 1 for Japanese (set in Japanese).
        /// </summary>
        public int intLang = 0;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void End_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Start_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in English; the English menu item is checked and intLang is set to 0
            // together, so the menu and the code agree.
            MenuEnglish.IsChecked = true;
            intLang = 0;
            this.Topmost = true;
        }

        /// <summary>
        /// Menu handler that relabels the buttons and descriptions in English, and unchecks the
        /// other menu item so the two stay mutually exclusive.
        /// </summary>
        private void English(object sender, RoutedEventArgs e)
        {
            Scoring_button.Content = "Data scoring";
            OneF_button.Content = "Checking \r\ndimensionality";
            Para_button.Content = "Estimation \r\nitem parameters";
            Theta_button.Content = "Estimation examinee \r\nparameters";
            Info_button.Content = "Item and Test \r\nInformation";
            textBlock.Text = "Select options";
            textBlock2.Text = "The format of item parameter file has changed from ver. 2.0.0";

            textBlock_Scoring.Text = "Scoring or re-cording the data";
            textBlock_OneF.Text = "Scree plot from polychoric correlation matrix";
            textBlock_OneF2.Text = "(Graded items Only)";
            // The Para description font size is set in both language handlers, so switching
            // language always resets it.
            textBlock_Para.FontSize = 16;
            textBlock_Para.Text = "1-, 2-, 3- paramerer logistic model, \r\nGraded response model, Nominal response model";
            textBlock_Theta.Text = "Examinees trait parameters (theta)\r\nPopulation distribution, Plausible values";
            textBlock_Info.Text = "Item or Test Characteristic Curve\r\nTest Infomation";

            MenuJapanese.IsChecked = false;
            intLang = 0;
        }

        /// <summary>
        /// Japanese counterpart of English; it sets intLang to 1 so windows opened afterwards use
        /// Japanese.
        /// </summary>
        private void Japanese(object sender, RoutedEventArgs e)
        {
            Scoring_button.Content = "採点・コード変換";
            OneF_button.Content = "一次元性確認";
            Para_button.Content = "項目母数推定";
            Theta_button.Content = "受検者母数推定";
            Info_button.Content = "項目特性曲線 \r\nテスト情報量";
            textBlock.Text = "処理選択";
            textBlock2.Text = "項目母数ファイルの形式がver. 2.0.0より変更されています。";

            textBlock_Scoring.Text = "採点，データの再コード化";
            textBlock_OneF.Text = "ポリコリック相関行列からスクリープロットを表示";
            textBlock_OneF2.Text = "（２値型・段階反応のみ）";
            textBlock_Para.FontSize = 18;
            textBlock_Para.Text = "1-, 2-, 3-ロジスティックモデル，段階反応モデル，\r\n名義反応モデル";
            textBlock_Theta.Text = "受検者母数の推定，母集団分布の推定，\r\n推算値 (Plausible Value) ";
            textBlock_Info.Text = "項目・テスト特性曲線，テスト情報曲線";

            MenuEnglish.IsChecked = false;
            intLang = 1;
        }

        private void Scoring_button_Click(object sender, RoutedEventArgs e)
        {
            Sco1 f5 = new Sco1();
            f5.Owner = this;
            // The language is copied at creation, so a child keeps the language that was active
            // when it opened.
            f5.intLang = intLang;
            f5.setParent(this);
            // Hiding rather than closing keeps this window and its state alive while the child is
            // open.
            this.Visibility = Visibility.Hidden;
            f5.Topmost = true;
            // Left and Top are copied so the child appears exactly where the menu was.
            f5.Left = this.Left;
            f5.Top = this.Top;
            f5.Show();
        }

        private void OneF_button_Click(object sender, RoutedEventArgs e)
        {
            OneF1 f5 = new OneF1();
            f5.Owner = this;
            f5.intLang = intLang;
            f5.setParent(this);
            this.Visibility = Visibility.Hidden;
            f5.Topmost = true;
            f5.Left = this.Left;
            f5.Top = this.Top;
            f5.Show();
        }

        private void Para_button_Click(object sender, RoutedEventArgs e)
        {
            Para1 f5 = new Para1();
            f5.Owner = this;
            f5.intLang = intLang;
            f5.setParent(this);
            this.Visibility = Visibility.Hidden;
            f5.Topmost = true;
            f5.Left = this.Left;
            f5.Top = this.Top;
            f5.Show();
        }

        private void Theta_button_Click(object sender, RoutedEventArgs e)
        {
            Theta1 f5 = new Theta1();
            f5.Owner = this;
            f5.intLang = intLang;
            f5.setParent(this);
            this.Visibility = Visibility.Hidden;
            f5.Topmost = true;
            f5.Left = this.Left;
            f5.Top = this.Top;
            f5.Show();
        }

        private void Info_button_Click(object sender, RoutedEventArgs e)
        {
            Info1 f5 = new Info1();
            f5.Owner = this;
            f5.intLang = intLang;
            // Owner is this window, so this hides the menu before setParent; the Visibility line
            // below hides it again.
            f5.Owner.Hide();
            f5.setParent(this);
            this.Visibility = Visibility.Hidden;
            f5.Topmost = true;
            f5.Left = this.Left;
            f5.Top = this.Top;
            f5.Show();
        }
    }
}
