/*
 * Shows order products held in the Datas dependency property and lets each row's delete button
 * remove its own product, but only while more than one remains and the user confirms.
 */
using JSON.GTA.ControlLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// CustomsInfo.xaml 的交互逻辑
    /// </summary>
    public partial class CustomsInfo : UserControl
    {
        public CustomsInfo()
        {
            InitializeComponent();
        }

        public ObservableCollection<OrderProduct> Datas
        {
            get { return (ObservableCollection<OrderProduct>)GetValue(DatasProperty); }
            set { SetValue(DatasProperty, value); }
        }

        /// <summary>
        /// The default is null, so the delete handler does nothing until a binding or caller
        /// assigns a collection.
        /// </summary>
        public static readonly DependencyProperty DatasProperty =
            DependencyProperty.Register("Datas", typeof(ObservableCollection<OrderProduct>), typeof(CustomsInfo), new PropertyMetadata(null));

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            ObservableCollection<OrderProduct> datas = this.Datas;
            if (datas != null)
            {
                if (datas.Count > 1)
                {
                    if (MessageBoxHelper.Confirm("确定移除指定的报关产品？"))
                    {
                        // The product comes from the clicked button's Tag; if Tag is not an
                        // OrderProduct, Remove is called with null.
                        var model = button.Tag as OrderProduct;
                        datas.Remove(model);
                    }
                }
                else
                {
                    MessageBoxHelper.ShowMessage("至少保留一项报关信息！");
                }
            }
        }
    }
}
