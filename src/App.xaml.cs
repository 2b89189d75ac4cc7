/*
 * Handles unhandled exceptions raised on the UI dispatcher thread, and swallows one specific COM
 * error so that it does not end the application.
 */
using System;
using System.Windows;


namespace EasyEstimation
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // 特定のCOM例外を無視して処理
            if (e.Exception is System.Runtime.InteropServices.COMException comEx)
            {
                if (comEx.ErrorCode == -2147221040) //0x800401D0
                {
                    // Any other exception stays unhandled and takes the default path.
                    e.Handled = true; // この例外は無視
                }
            }
        }
    }
}
