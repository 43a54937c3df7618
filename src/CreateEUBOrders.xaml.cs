/*
 * Shows the given orders as EUB orders in a dialog, bound through DataContext, and sends them to
 * the carrier through Helper. ShowDialog moves itself onto the UI thread first. Submit_Click
 * checks for a saved account. It then hands Submit and a copy of the orders to
 * ThreadProxy.Execute, with Submitted as the callback. Submitted reads the bool result and closes
 * the dialog with true only when every order is submitted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using JSON.GTA.API.Contract;
using JSON.GTA.ControlLibrary;
using JSON.GTA.Utilities;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// CreateEUBOrders.xaml 的交互逻辑
    /// </summary>
    public partial class CreateEUBOrders : BaseWindow
    {
        ObservableCollection<OrderEUB> _orders;

        /// <summary>
        /// Orders whose receiver or country is missing are left out without notice, so the dialog
        /// can list fewer orders than it was given.
        /// </summary>
        public CreateEUBOrders(ReadOnlyCollection<LogisticsOrder2> datas, ShopType type)
        {
            InitializeComponent();
            Title = string.Format("提交到{0}", Helper.LogisticsName);
            // EUB orders all go by the way that the service keeps for EUB.
            DataContext = _orders = new ObservableCollection<OrderEUB>(datas
                .Where(d => d.Receiver != null && d.Receiver.Country != null)
                .Select(d => new OrderEUB(d) { EMSKIND = "EUB" }));
        }

        public static bool ShowDialog(ReadOnlyCollection<LogisticsOrder2> datas, ShopType type)
        {
            // When called off the UI thread, it calls itself again through the Dispatcher and
            // unboxes the bool that the second call returns.
            if (!ApplicationExt.IsUIThread(Application.Current))
            {
                return (bool)Application.Current.Dispatcher.Invoke(new Func<ReadOnlyCollection<LogisticsOrder2>, ShopType, bool>(ShowDialog), datas, type);
            }
            // Window.ShowDialog gives a bool?, and both false and null count as not done.
            return new CreateEUBOrders(datas, type).ShowDialog() == true;
        }

        private void SetAccount_Click(object sender, RoutedEventArgs e)
        {
            InputClientAccount.ShowWindow();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (Helper.ValidationLogin())
            {
                // Copying to an array gives the worker a fixed list instead of the bound
                // collection.
                ThreadProxy.Execute(Submit, _orders.ToArray(), Submitted);
            }
        }

        /// <summary>
        /// Runs on a worker thread; true once every order is submitted.
        /// </summary>
        bool Submit(OrderEUB[] orders)
        {
            Helper.SubmitOrders(orders);
            // Orders submitted in an earlier attempt count as well. For an empty array, All gives
            // true.
            return orders.All(o => o.IsSubmitted);
        }

        void Submitted(ThreadProxyCallbackResult obj)
        {
            if ((bool)obj.Result)
            {
                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                // Otherwise the dialog stays open, so the messages written to ErrorMessage can be
                // seen.
                DialogResult = true;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
