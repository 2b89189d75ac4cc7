/*
 * Plain window with only its generated initialization; its content is defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace EasyEstimation
{
    /// <summary>
    /// Wait.xaml の相互作用ロジック
    /// </summary>
    public partial class Wait : Window
    {
        public Wait()
        {
            InitializeComponent();
        }
    }
}
