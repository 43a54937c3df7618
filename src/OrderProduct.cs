/*
 * Holds one declared product line as bindable properties that raise change notifications, filled
 * once from a LogisticsProduct2. The constructor turns the source's per-unit declared value into a
 * line total and supplies a default when no weight is given. The IDataErrorInfo members check the
 * English name, the total price and the quantity, and Error combines every failure into one
 * string.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using JSON.GTA.API.Contract;

namespace JSON.GTA.Logistics.SelreLix
{

    /// <summary>
    /// 申报物品信息
    /// </summary>
    public class OrderProduct : INotifyPropertyChanged, IDataErrorInfo
    {


        /// <summary>
        /// 实现属性改变
        /// </summary>
        [field: NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this._propertyChanged += value; }
            remove { this._propertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// source is dereferenced at once, so it must not be null. DeclarePrice is the unit value
        /// times Quantity, so 2.5 with Quantity 4 gives 10. With no value the price is 0, which
        /// then fails the DeclarePrice check. A missing weight becomes 0.3, and the weight is not
        /// multiplied by Quantity.
        /// </summary>
        public OrderProduct(LogisticsProduct2 source)
        {
            if (source.DeclareValue.HasValue)
            {
                this.DeclarePrice = source.DeclareValue.Value * source.Quantity;
            }
            else
            {
                this.DeclarePrice = 0;
            }
            this.DeclareNameCn = source.TradeNameCn;
            this.DeclareNameEn = source.TradeNameEn;
            this.DeclareQuantity = source.Quantity;
            this.DeclareWeight = source.DeclareWeight.HasValue ? source.DeclareWeight.Value : 0.300;
        }


        private string _declareNameEn;

        /// <summary>
        /// 物品申报名称(英文)
        /// </summary>
        public string DeclareNameEn
        {
            get { return _declareNameEn; }
            set
            {
                if (_declareNameEn != value)
                {
                    _declareNameEn = value;
                    OnPropertyChanged("DeclareNameEn");
                }
            }
        }

        private string _declareNameCn;

        /// <summary>
        /// 物品申报名称(中文)
        /// </summary>
        public string DeclareNameCn
        {
            get { return _declareNameCn; }
            set
            {
                if (_declareNameCn != value)
                {
                    _declareNameCn = value;
                    OnPropertyChanged("DeclareNameCn");
                }
            }
        }

        private double _declarePrice;

        /// <summary>
        /// 物品申报总价
        /// </summary>
        public double DeclarePrice
        {
            get { return _declarePrice; }
            set
            {
                if (_declarePrice != value)
                {
                    _declarePrice = value;
                    OnPropertyChanged("DeclarePrice");
                }
            }
        }

        private int _declareQuantity;

        /// <summary>
        /// 物品数
        /// </summary>
        public int DeclareQuantity
        {
            get { return _declareQuantity; }
            set
            {
                if (_declareQuantity != value)
                {
                    _declareQuantity = value;
                    OnPropertyChanged("DeclareQuantity");
                }
            }
        }



        private double _declareWeight;

        /// <summary>
        /// 物品单重
        /// </summary>
        public double DeclareWeight
        {
            get { return _declareWeight; }
            set
            {
                if (_declareWeight != value)
                {
                    _declareWeight = value;
                    OnPropertyChanged("DeclareWeight");
                }
            }
        }


        /// <summary>
        /// Checks DeclareNameEn, DeclarePrice and DeclareQuantity in that order and joins the
        /// failures with the '、' separator. For example, a blank name and a zero quantity give two
        /// messages, with the price message between them only if the price also fails.
        /// </summary>
        public string Error
        {
            get
            {
                List<string> errors = new List<string>(new string[] {
                    this["DeclareNameEn"],this["DeclarePrice"], this["DeclareQuantity"]});
                // The indexer returns string.Empty for a passing field, so removing empty entries
                // leaves only failures.
                errors.RemoveAll(e => string.IsNullOrEmpty(e));
                if (errors.Count > 0)
                {
                    return string.Join("、", errors);
                }
                else
                {
                    // Returns null, not an empty string, when all three checks pass.
                    return null;
                }
            }
        }

        /// <summary>
        /// The name check uses IsNullOrEmpty, so a name made only of spaces passes. Price and
        /// quantity must be strictly above zero. Any other name, including DeclareNameCn and
        /// DeclareWeight, returns an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "DeclareNameEn":
                        if (string.IsNullOrEmpty(this.DeclareNameEn))
                        {
                            return string.Format(Formats.NotNull, Keywords.DeclareNameEn);
                        }
                        break;
                    case "DeclarePrice":
                        if (this.DeclarePrice <= 0)
                        {
                            return string.Format(Formats.GreaterThanZero, Keywords.DeclarePrice);
                        }
                        break;
                    case "DeclareQuantity":
                        if (this.DeclareQuantity <= 0)
                        {
                            return string.Format(Formats.GreaterThanZero, Keywords.DeclareQuantity);
                        }
                        break;
                }
                return string.Empty;
            }
        }
    }
}
