/*
 * A modal dialog collects an account Id and key for the SelreLix logistics company. The
 * constructor fills both boxes from Helper.GetClientAccount when that returns an array; otherwise
 * it puts focus on the Id box. OK rejects blank or whitespace-only entries, passes the two values
 * to LogisticsClientHelper.Save and closes with DialogResult true. ShowWindow opens the dialog and
 * reports whether OK ended it.
 */
using JSON.GTA.ControlLibrary;
using JSON.GTA.API.Contract;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// InputClientAccount.xaml 的交互逻辑
    /// </summary>
    public partial class InputClientAccount : BaseWindow
    {
        public InputClientAccount()
        {
            InitializeComponent();
            string[] clientAccount = Helper.GetClientAccount();
            if (clientAccount != null)
            {
                // Element 0 goes to the Id box and element 1 to the key box, the same order
                // OK_Click saves them in. An array shorter than two elements throws here.
                this.txtAccountId.Text = clientAccount[0];
                this.txtAccountKey.Text = clientAccount[1];
            }
            else
            {
                this.txtAccountId.Focus();
            }

        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtAccountId.Text))
            {
                ControlLibrary.MessageBoxHelper.ShowMessage("授权Id不能为空。");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtAccountKey.Text))
            {
                ControlLibrary.MessageBoxHelper.ShowMessage("授权密钥不能为空。");
                return;
            }
            LogisticsClientHelper.Save(LogisticsCompany.SelreLix,
                new string[] { 
                    this.txtAccountId.Text,
                    this.txtAccountKey.Text
                });
            this.DialogResult = true;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// 登陆账号
        /// </summary>
        internal static bool ShowWindow()
        {
            if (System.Windows.Application.Current.IsUIThread())
            {
                return new InputClientAccount().ShowDialog() == true;
            }
            else
            {
                // When IsUIThread reports false, the method re-invokes itself synchronously
                // through the dispatcher, so the second call takes the UI-thread branch; the boxed
                // bool it returns is then unboxed.
                return (bool)(Application.Current.Dispatcher.Invoke(new Func<bool>(ShowWindow)));
            }
        }
    }
}
