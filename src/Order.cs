/*
 * Extends OrderEUB with a list of products and three choices: language, item type and pay way.
 * Helper.ToRecord sends them, and Helper.SubmitOrders checks each product's Error before sending.
 * Each setter raises PropertyChanged only when the stored reference changes, so bound controls
 * refresh on a real assignment. Reset restores the base fields, then rebuilds the product list
 * from Source.
 */
using System.Collections.ObjectModel;
using System.Linq;
using JSON.GTA.API.Contract;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// 订单信息：EUB订单加上报关产品、语言、物品类型和付款方式
    /// </summary>
    public class Order : OrderEUB
    {
        public Order(LogisticsOrder2 order) : base(order)
        {
        }

        /// <summary>
        /// Also rebuilds the products from Source, one per line.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Assigning a new collection always raises ContainProducts, so bindings switch to the
            // rebuilt list. A null Source.Products makes Select throw.
            this.ContainProducts = new ObservableCollection<OrderProduct>(Source.Products.Select(p => new OrderProduct(p)));
        }

        private ObservableCollection<OrderProduct> _containProducts;
        public ObservableCollection<OrderProduct> ContainProducts
        {
            get { return _containProducts; }
            set
            {
                // This compares references, so setting the same collection instance again raises
                // no event.
                if (_containProducts != value)
                {
                    _containProducts = value;
                    OnPropertyChanged("ContainProducts");
                }
            }
        }

        /// <summary>
        /// ToRecord sends this choice's Value as NLanguage, or null when it is unset.
        /// </summary>
        private MyType _nLanguage;
        public MyType NLanguage
        {
            get { return _nLanguage; }
            set
            {
                if (_nLanguage != value)
                {
                    _nLanguage = value;
                    OnPropertyChanged("NLanguage");
                }
            }
        }

        /// <summary>
        /// ToRecord sends this choice's Value as ItemType, or null when it is unset.
        /// </summary>
        private MyType _itemType;
        public MyType ItemType
        {
            get { return _itemType; }
            set
            {
                if (_itemType != value)
                {
                    _itemType = value;
                    OnPropertyChanged("ItemType");
                }
            }
        }

        /// <summary>
        /// ToRecord sends this choice's Value as NpayWay, or null when it is unset.
        /// </summary>
        private MyType _npayWay;
        public MyType NpayWay
        {
            get { return _npayWay; }
            set
            {
                if (_npayWay != value)
                {
                    _npayWay = value;
                    OnPropertyChanged("NpayWay");
                }
            }
        }
    }
}
