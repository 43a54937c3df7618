using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using JSON.GTA.API.Contract;
using JSON.GTA.ControlLibrary;
using Newtonsoft.Json.Linq;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// CreateOrder 的数据：订单、可选项与提交
    /// </summary>
    public class ViewModels
    {
        /// <summary>
        /// Lists an Order for each order whose receiver has a country, each starting with the first
        /// language, item type and pay way, then loads the carrier's ways.
        /// </summary>
        public ViewModels(Window window, ReadOnlyCollection<LogisticsOrder2> datas, ShopType type)
        {
            NLanguagesList = new List<MyType> { new MyType("中文", "1"), new MyType("英文", "2") };
            ItemTypes = new List<MyType> { new MyType("礼品", "1"), new MyType("文件", "2"), new MyType("商品货样", "3"), new MyType("其他", "4") };
            NPayWays = new List<MyType> { new MyType("寄件人付", "1"), new MyType("收件人付", "2") };
            Ways = new ObservableCollection<MyType>();
            Orders = new ObservableCollection<Order>(datas.Where(d => d.Receiver != null && d.Receiver.Country != null)
                .Select(d => new Order(d) { NLanguage = NLanguagesList[0], ItemType = ItemTypes[0], NpayWay = NPayWays[0] }));
            MappingWays();
        }

        public ObservableCollection<Order> Orders { get; private set; }

        public List<MyType> NLanguagesList { get; private set; }

        public List<MyType> ItemTypes { get; private set; }

        public List<MyType> NPayWays { get; private set; }

        /// <summary>
        /// 物流渠道：Name 显示，Value 为渠道代码
        /// </summary>
        public ObservableCollection<MyType> Ways { get; private set; }

        /// <summary>
        /// Loads the ways with the service's GetWays request; a failure is shown and leaves the list
        /// as it was.
        /// </summary>
        public void MappingWays()
        {
            if (!Helper.ValidationLogin()) return;
            try
            {
                JObject answer = Helper.Request("GetWays");
                int returnValue = answer["ReturnValue"].Value<int>();
                if (returnValue < 0)
                {
                    throw new Exception(Helper.GetErrorMessage(returnValue.ToString()));
                }
                Ways.Clear();
                foreach (JToken way in answer["RecList"])
                {
                    Ways.Add(new MyType(way["cName"].Value<string>(), way["cCode"].Value<string>()));
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowMessage(ex.Message);
            }
        }

        public bool Submit(Order order)
        {
            return Submit(new Order[] { order });
        }

        /// <summary>
        /// Runs on a worker thread; true when any order in Orders is submitted.
        /// </summary>
        public bool Submit(Order[] orders)
        {
            if (Helper.ValidationLogin())
            {
                Helper.SubmitOrders(orders);
            }
            return Orders.Any(o => o.IsSubmitted);
        }
    }
}
