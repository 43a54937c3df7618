/*
 * A WPF dialog lets the user review a batch of logistics orders, bulk-edit declared names, prices,
 * quantities, weights and per-order options, and submit them. The constructor builds one
 * ViewModels instance whose Orders collection every handler reads and changes. Submissions run
 * through ThreadProxy, and DefaultCallback then offers to drop the orders flagged IsSubmitted.
 * Emptying the list sets DialogResult to true, which closes the window and makes the static
 * ShowDialog return true. Numeric bulk edits pass the menu item's Tag to Calc, and Converter turns
 * the same Tag into the prompt label.
 */
using JSON.GTA.API.Contract;
using JSON.GTA.ControlLibrary;
using JSON.GTA.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// CreateOrder.xaml 的交互逻辑
    /// </summary>
    public partial class CreateOrder : BaseWindow
    {
        /// <summary>
        /// Set once in the constructor and shared as the DataContext, so bound controls and
        /// handlers work on the same Orders collection.
        /// </summary>
        ViewModels _viewModels;

        public CreateOrder(ReadOnlyCollection<LogisticsOrder2> datas, API.Contract.ShopType type)
        {
            InitializeComponent();
            Title = string.Format("提交到{0}", Helper.LogisticsName);
            // The same instance goes to the field and the DataContext, so edits made in code to
            // _viewModels appear in the bound view.
            DataContext = _viewModels = new ViewModels(this, datas, type);
        }

        /// <summary>
        /// Returns true only when the dialog ends with DialogResult true. A null result, such as
        /// from Close, counts as false. Called from another thread, it re-invokes itself on the
        /// application dispatcher, because the window must be built on the UI thread.
        /// </summary>
        public static bool ShowDialog(ReadOnlyCollection<LogisticsOrder2> datas, API.Contract.ShopType type)
        {
            if (ApplicationExt.IsUIThread(Application.Current))
            {
                bool? b = new CreateOrder(datas, type).ShowDialog();
                return b.HasValue && b.Value;
            }
            // On the dispatcher thread the recursive call passes the IsUIThread check and takes
            // the first branch. Invoke blocks until the dialog closes, and the returned object is
            // unboxed to bool.
            return (bool)Application.Current.Dispatcher.Invoke(new Func<ReadOnlyCollection<LogisticsOrder2>, API.Contract.ShopType, bool>(ShowDialog), datas, type);
        }

        #region 事件响应


        private void SubmitSingle_Click(object sender, RoutedEventArgs e)
        {
            if (ControlLibrary.MessageBoxHelper.Confirm(Confirms.SubmitCurrentItem))
            {
                // The clicked button's DataContext is the row's Order. Submit runs through
                // ThreadProxy, and its bool result reaches DefaultCallback.
                ThreadProxy.Execute<Order, bool>(_viewModels.Submit, (Order)((Button)sender).DataContext, DefaultCallback);
            }
        }

        /// <summary>
        /// Serves both single and bulk submission. The Result is cast to bool, so Submit must
        /// return a bool. A false result leaves the list as it is.
        /// </summary>
        void DefaultCallback(ThreadProxyCallbackResult obj)
        {
            if ((bool)obj.Result)
            {
                RemoveSubmit();
            }
        }

        void RemoveSubmit()
        {
            if (ControlLibrary.MessageBoxHelper.Confirm(Confirms.RemoveSubmitted))
            {
                // ToArray snapshots the matching orders first, because removing from Orders while
                // the Where query still enumerates it would throw.
                foreach (Order item in _viewModels.Orders.Where(o => o.IsSubmitted).ToArray())
                {
                    _viewModels.Orders.Remove(item);
                }

                // Once the last order is gone, setting DialogResult closes the modal window and
                // reports success to the static ShowDialog.
                if (_viewModels.Orders.Count == 0)
                {
                    DialogResult = true;
                }
            }
        }

        private void ResetSingle_Click(object sender, RoutedEventArgs e)
        {
            if (ControlLibrary.MessageBoxHelper.Confirm(Confirms.ResetCurrentItem))
            {
                Order source = (Order)((Button)sender).DataContext;
                source.Reset();
            }
        }

        private void RemoveSingle_Click(object sender, RoutedEventArgs e)
        {
            if (ControlLibrary.MessageBoxHelper.Confirm(Confirms.RemoveCurrentItem))
            {
                Order source = (Order)((Button)sender).DataContext;
                _viewModels.Orders.Remove(source);

                // Same rule as after bulk removal: an empty list ends the dialog with a true
                // result.
                if (_viewModels.Orders.Count == 0)
                {
                    DialogResult = true;
                }
            }
        }

        private void DeclareNameSetAsCN_Click(object sender, RoutedEventArgs e)
        {
            // The "Replace" tag sets every product's Chinese declare name to one typed value. Any
            // other tag opens FindAndReplace, whose Executed maps each existing name to its new
            // form. A menu item without a Tag makes ToString throw.
            if (((MenuItem)e.OriginalSource).Tag.ToString() == "Replace")
            {
                string value = string.Empty;

                if (InputDialog.ShowInputDialog("统一设置中文名：", ref value))
                {
                    foreach (Order item in _viewModels.Orders)
                    {
                        foreach (OrderProduct item2 in item.ContainProducts)
                        {
                            item2.DeclareNameCn = value;
                        }
                    }
                }
            }
            else
            {
                FindAndReplace findAndReplace = new FindAndReplace();

                // With Owner set, the find dialog stays above this window while it is open.
                findAndReplace.Owner = this;
                bool? b = findAndReplace.ShowDialog();

                if (b.HasValue && b.Value == true)
                {
                    foreach (Order item in _viewModels.Orders)
                    {
                        foreach (OrderProduct item2 in item.ContainProducts)
                        {
                            item2.DeclareNameCn = findAndReplace.Executed(item2.DeclareNameCn);
                        }
                    }
                }
            }
        }

        private void DeclareNameSetAs_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the Chinese-name handler, but writes DeclareNameEn.
            if (((MenuItem)e.OriginalSource).Tag.ToString() == "Replace")
            {
                string value = string.Empty;

                if (InputDialog.ShowInputDialog("统一设置英文名：", ref value))
                {
                    foreach (Order item in _viewModels.Orders)
                    {
                        foreach (OrderProduct item2 in item.ContainProducts)
                        {
                            item2.DeclareNameEn = value;
                        }
                    }
                }
            }
            else
            {
                FindAndReplace findAndReplace = new FindAndReplace();
                findAndReplace.Owner = this;
                bool? b = findAndReplace.ShowDialog();

                if (b.HasValue && b.Value == true)
                {
                    foreach (Order item in _viewModels.Orders)
                    {
                        foreach (OrderProduct item2 in item.ContainProducts)
                        {
                            item2.DeclareNameEn = findAndReplace.Executed(item2.DeclareNameEn);
                        }
                    }
                }
            }
        }

        private void DeclarePriceSetAs_Click(object sender, RoutedEventArgs e)
        {
            // "as string" yields null for a missing or non-string Tag. In that case Calc returns
            // values unchanged, and Converter's null prints as empty in the prompt.
            string type = ((MenuItem)e.OriginalSource).Tag as string;
            double value = 0;
            // The prompt names the operation from Converter.
            if (InputDialog.ShowInputDialog(string.Format("统一设置报关价（{0}）：", Converter(type)), ref value))
            {
                foreach (Order item in _viewModels.Orders)
                {
                    foreach (OrderProduct item2 in item.ContainProducts)
                    {
                        // Goes through the double overload of Calc. For example, Add with value
                        // 1.5 turns 10 into 11.5, and Replace with 8 sets every price to 8.
                        item2.DeclarePrice = Calc(item2.DeclarePrice, value, type);
                    }
                }
            }
        }

        private void DeclarePiecesSetAs_Click(object sender, RoutedEventArgs e)
        {
            string type = ((MenuItem)e.OriginalSource).Tag as string;
            int value = 0;
            if (InputDialog.ShowInputDialog(string.Format("统一设置数量（{0}）：", Converter(type)), ref value))
            {
                foreach (Order item in _viewModels.Orders)
                {
                    foreach (OrderProduct item2 in item.ContainProducts)
                    {
                        // Results below 1 are stored as 1. For example, quantity 3 with Subtract 5
                        // gives -2, which becomes 1. Quantity 1 with Divide 2 gives 0 by integer
                        // division, which also becomes 1.
                        int result = Calc(item2.DeclareQuantity, value, type);
                        if (result < 1)
                        {
                            item2.DeclareQuantity = 1;
                        }
                        else
                        {
                            item2.DeclareQuantity = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a bulk edit to a double. The type string comes from the menu item Tag and must
        /// be "Add", "Subtract", "Multiply", "Divide" or "Replace"; anything else, including null,
        /// returns source unchanged. Results are rounded to digits places, e.g. Multiply 12.345 by
        /// 2 gives 24.69.
        /// </summary>
        private double Calc(double source, double value, string type, int digits = 2)
        {
            switch (type)
            {
                case "Add":
                    return Math.Round(source + value, digits);
                case "Subtract":
                    return Math.Round(source - value, digits);
                case "Multiply":
                    return Math.Round(source * value, digits);
                case "Divide":
                    // Floating-point division by zero does not throw, so a zero divisor is checked
                    // here and keeps the source, as the integer form does.
                    if (value == 0)
                    {
                        return source;
                    }
                    return Math.Round(source / value, digits);
                case "Replace":
                    return value;
                default:
                    return source;
            }
        }

        /// <summary>
        /// Applies the same operations as the double overload, but without rounding. Divide
        /// truncates toward zero, so 7 / 2 gives 3. A zero divisor throws DivideByZeroException,
        /// which the catch turns into the unchanged source.
        /// </summary>
        private int Calc(int source, int value, string type)
        {
            switch (type)
            {
                case "Add":
                    return source + value;
                case "Subtract":
                    return source - value;
                case "Multiply":
                    return source * value;
                case "Divide":
                    try
                    {
                        return source / value;
                    }
                    catch
                    {
                        return source;
                    }
                case "Replace":
                    return value;
                default:
                    return source;
            }
        }

        /// <summary>
        /// Turns the operation tag into the label shown in the input prompt. An unknown or null tag
        /// gives null.
        /// </summary>
        private string Converter(string type)
        {
            switch (type)
            {
                case "Add":
                    return "加";
                case "Subtract":
                    return "减";
                case "Multiply":
                    return "乘";
                case "Divide":
                    return "除";
                case "Replace":
                    return "替换";
                default:
                    return null;
            }
        }

        private void WeightSetAs_Click(object sender, RoutedEventArgs e)
        {
            string type = ((MenuItem)e.OriginalSource).Tag as string;
            double value = 0;
            if (InputDialog.ShowInputDialog(string.Format("统一设置报关重量（{0}）：", Converter(type)), ref value))
            {
                foreach (Order item in _viewModels.Orders)
                {
                    foreach (OrderProduct item2 in item.ContainProducts)
                    {
                        // Uses the double Calc with the default of two decimal places. Unlike
                        // quantities, no lower bound is applied here.
                        item2.DeclareWeight = Calc(item2.DeclareWeight, value, type);
                    }
                }
            }
        }

        /// <summary>
        /// The Tag names an entry of NLanguagesList. FirstOrDefault gives null when no Name
        /// matches, and that null is then assigned to every order.
        /// </summary>
        private void NLanguagesList_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            string tag = menuItem.Tag as string;
            foreach (Order item in _viewModels.Orders)
            {
                item.NLanguage = _viewModels.NLanguagesList.FirstOrDefault(p => p.Name == tag);
            }
        }

        private void ItemTypes_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            string tag = menuItem.Tag as string;
            foreach (Order item in _viewModels.Orders)
            {
                // Same lookup by Name against ItemTypes. An unmatched tag clears ItemType on all
                // orders.
                item.ItemType = _viewModels.ItemTypes.FirstOrDefault(p => p.Name == tag);
            }
        }

        private void NPayWays_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            string tag = menuItem.Tag as string;
            foreach (Order item in _viewModels.Orders)
            {
                // Same lookup against NPayWays. An unmatched tag sets NpayWay to null on every
                // order.
                item.NpayWay = _viewModels.NPayWays.FirstOrDefault(p => p.Name == tag);
            }
        }

        private void SetAccount_Click(object sender, RoutedEventArgs e)
        {
            // Opens the client account window. Nothing here reads its result.
            InputClientAccount.ShowWindow();
        }

        private void MappingWays_Click(object sender, RoutedEventArgs e)
        {
            _viewModels.MappingWays();
        }

        private void ResetAll_Click(object sender, RoutedEventArgs e)
        {
            if (ControlLibrary.MessageBoxHelper.Confirm(Confirms.ResetAllItems))
            {
                // Resets every listed order, including submitted ones that were not removed.
                foreach (Order item in _viewModels.Orders)
                {
                    item.Reset();
                }
            }
        }

        private void SubmitAll_Click(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so the confirmation box appears only after ValidationLogin
            // succeeds.
            if (Helper.ValidationLogin() && ControlLibrary.MessageBoxHelper.Confirm(Confirms.SubmitAllItems))
            {
                // Passes a snapshot array, so later changes to Orders do not alter the batch
                // handed to Submit.
                ThreadProxy.Execute(_viewModels.Submit, _viewModels.Orders.ToArray(), DefaultCallback);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves it null, so the static ShowDialog
            // returns false.
            Close();
        }

        #endregion
    }
}
