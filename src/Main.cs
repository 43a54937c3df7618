/*
 * OrderEUB wraps a LogisticsOrder2 as an editable copy of its fields that raises change
 * notifications and validates four receiver fields for data binding. MainLogistics implements
 * ILogistics2, and its constructor writes static Helper settings that steer every other member.
 * Those settings choose the value of Company, the order dialog that CreateOrders opens and the
 * label window that GetPrintLabels shows. QueryLogisticsInfo posts a signed JSON request, built by
 * GetJsonStr, to the service at Helper.DomainName and returns the cNo of the first record it gets
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using JSON.GTA.API.Contract;
using Newtonsoft.Json.Linq;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// EMS物流信息集合
    /// </summary>
    public class OrderEUB : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// The handler list is a field, so NonSerialized keeps subscribers out of any serialized
        /// copy of the order.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// The explicit add and remove accessors store subscribers in _propertyChanged, which
        /// OnPropertyChanged then invokes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._propertyChanged += value;
            }
            remove
            {
                this._propertyChanged -= value;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// After the null check, Reset runs at once, so every copied property holds the order's
        /// values by the time the constructor returns.
        /// </summary>
        public OrderEUB(LogisticsOrder2 order)
        {
            if (order == null) throw new ArgumentNullException("data");
            this.Source = order;
            this.Reset();
        }

        /// <summary>
        /// Copies the order's fields back into the properties, overwriting any edits and raising
        /// PropertyChanged for each value that differs. Receiver, Receiver.Country and OldLogistics
        /// are dereferenced without checks, so a null in any of them throws. Rcountry becomes the
        /// first Country2Collection.Current entry with a matching Code, or null when none matches.
        /// EMSKIND, Street2, RuinitName, MD5, IsSubmitted and ErrorMessage are left untouched.
        /// </summary>
        public virtual void Reset()
        {
            this.NUM = Source.Number;
            this.Receiver = Source.Receiver.Name;
            this.Rcountry = Country2Collection.Current.FirstOrDefault(p => p.Code == Source.Receiver.Country.Code);
            this.Street1 = Source.Receiver.Street;
            this.RPhone = Source.Receiver.Tel;
            this.RSMS = Source.Receiver.Mobile;
            this.RCity = Source.Receiver.City;
            this.RProvince = Source.Receiver.Province;
            this.REmail = Source.Receiver.Email;
            this.RPostCode = Source.Receiver.Postcode;
            this.Memo = Source.Remark;
            this.TrackingNumber = Source.OldLogistics.TrackingNumber;
            this.CGoods = Source.TradeNameCN;
            this.CGoodsA = Source.TradeName;
            this.FPrice = Source.DeclareValue;
            this.FWeight = Source.DeclareWeight;
            this.IQuantity = Source.Quantity;
        }

        public LogisticsOrder2 Source { get; set; }

        /// <summary>
        /// Each property from here on stores a new value and raises PropertyChanged with its own
        /// name only when the value differs. Assigning an equal string or number raises nothing.
        /// </summary>
        private string _cGoods;
        public string CGoods
        {
            get { return _cGoods; }
            set
            {
                if (_cGoods != value)
                {
                    _cGoods = value;
                    OnPropertyChanged("CGoods");
                }
            }
        }

        private string _cGoodsA;
        public string CGoodsA
        {
            get { return _cGoodsA; }
            set
            {
                if (_cGoodsA != value)
                {
                    _cGoodsA = value;
                    OnPropertyChanged("CGoodsA");
                }
            }
        }

        private double fPrice;
        public double FPrice
        {
            get { return fPrice; }
            set
            {
                if (fPrice != value)
                {
                    fPrice = value;
                    OnPropertyChanged("FPrice");
                }
            }
        }

        private double fWeight;
        public double FWeight
        {
            get { return fWeight; }
            set
            {
                if (fWeight != value)
                {
                    fWeight = value;
                    OnPropertyChanged("FWeight");
                }
            }
        }

        private int iQuantity;
        public int IQuantity
        {
            get { return iQuantity; }
            set
            {
                if (iQuantity != value)
                {
                    iQuantity = value;
                    OnPropertyChanged("IQuantity");
                }
            }
        }

        private string _trackingNumber;
        public string TrackingNumber
        {
            get { return _trackingNumber; }
            set
            {
                if (_trackingNumber != value)
                {
                    _trackingNumber = value;
                    OnPropertyChanged("TrackingNumber");
                }
            }
        }

        private string _num;
        public string NUM
        {
            get { return _num; }
            set
            {
                if (_num != value)
                {
                    _num = value;
                    OnPropertyChanged("NUM");
                }
            }
        }

        private string _emskind;
        public string EMSKIND
        {
            get { return _emskind; }
            set
            {
                if (_emskind != value)
                {
                    _emskind = value;
                    OnPropertyChanged("EMSKIND");
                }
            }
        }

        private string _receiver;
        public string Receiver
        {
            get { return _receiver; }
            set
            {
                if (_receiver != value)
                {
                    _receiver = value;
                    OnPropertyChanged("Receiver");
                }
            }
        }

        private Country2 _rcountry;
        public Country2 Rcountry
        {
            get { return _rcountry; }
            set
            {
                if (_rcountry != value)
                {
                    _rcountry = value;
                    OnPropertyChanged("Rcountry");
                }
            }
        }


        private string _street1;
        public string Street1
        {
            get { return _street1; }
            set
            {
                if (_street1 != value)
                {
                    _street1 = value;
                    OnPropertyChanged("Street1");
                }
            }
        }

        private string _street2;
        public string Street2
        {
            get { return _street2; }
            set
            {
                if (_street2 != value)
                {
                    _street2 = value;
                    OnPropertyChanged("Street2");
                }
            }
        }

        private string _rsms;
        public string RSMS
        {
            get { return _rsms; }
            set
            {
                if (_rsms != value)
                {
                    _rsms = value;
                    OnPropertyChanged("RSMS");
                }
            }
        }

        private string _rphone;
        public string RPhone
        {
            get { return _rphone; }
            set
            {
                if (_rphone != value)
                {
                    _rphone = value;
                    OnPropertyChanged("RPhone");
                }
            }
        }

        private string _ruinitName;

        public string RuinitName
        {
            get { return _ruinitName; }
            set
            {
                if (_ruinitName != value)
                {
                    _ruinitName = value;
                    OnPropertyChanged("RuinitName");
                }
            }
        }

        private string _rPostCode;
        public string RPostCode
        {
            get { return _rPostCode; }
            set
            {
                if (_rPostCode != value)
                {
                    _rPostCode = value;
                    OnPropertyChanged("RPostCode");
                }
            }
        }

        private string _rCity;
        public string RCity
        {
            get { return _rCity; }
            set
            {
                if (_rCity != value)
                {
                    _rCity = value;
                    OnPropertyChanged("RCity");
                }
            }
        }

        private string _rProvince;
        public string RProvince
        {
            get { return _rProvince; }
            set
            {
                if (_rProvince != value)
                {
                    _rProvince = value;
                    OnPropertyChanged("RProvince");
                }
            }
        }

        private string _rEmail;
        public string REmail
        {
            get { return _rEmail; }
            set
            {
                if (_rEmail != value)
                {
                    _rEmail = value;
                    OnPropertyChanged("REmail");
                }
            }
        }

        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                if (_memo != value)
                {
                    _memo = value;
                    OnPropertyChanged("Memo");
                }
            }
        }

        private string _md5;
        public string MD5
        {
            get { return _md5; }
            set
            {
                if (_md5 != value)
                {
                    _md5 = value;
                    OnPropertyChanged("MD5");
                }
            }
        }

        private bool _isSubmitted;
        public bool IsSubmitted
        {
            get { return _isSubmitted; }
            set
            {
                if (_isSubmitted != value)
                {
                    _isSubmitted = value;
                    OnPropertyChanged("IsSubmitted");
                }
            }
        }

        private bool _hasErrorMessage;
        /// <summary>
        /// The setter is private, and ErrorMessage is the only code shown that sets it, keeping it
        /// true exactly when the message has non-whitespace text.
        /// </summary>
        public bool HasErrorMessage
        {
            private set
            {
                if (_hasErrorMessage != value)
                {
                    _hasErrorMessage = value;
                    OnPropertyChanged("HasErrorMessage");
                }
            }
            get
            {
                return _hasErrorMessage;
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    // HasErrorMessage is updated and announced before the ErrorMessage
                    // notification, so a listener reacting to either one sees both values already
                    // current.
                    HasErrorMessage = !string.IsNullOrWhiteSpace(value);
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Joins the non-blank indexer results for Receiver, RCity, RPostCode and RProvince, one
        /// per line, and returns an empty string when all four pass. For example, an empty Receiver
        /// and a 20-character RPostCode give NotNull, then Overlength, on two lines.
        /// </summary>
        public string Error
        {
            get
            {
                string[] es = new string[] { this["Receiver"], this["RCity"], this["RPostCode"], this["RProvince"] };
                return string.Join(Environment.NewLine, es.Where(e => !string.IsNullOrWhiteSpace(e)));
            }
        }

        /// <summary>
        /// This is the per-field IDataErrorInfo check, and only these four names are validated; any
        /// other name returns an empty string. A blank value returns NotNull before its length is
        /// checked. The limit is 63 characters for Receiver and RProvince and 15 for RPostCode, and
        /// RCity has no length limit.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Receiver":
                        if (string.IsNullOrWhiteSpace(Receiver)) return ResxInfo.NotNull;
                        if (Receiver.Length > 63) return ResxInfo.Overlength;
                        break;

                    case "RCity":
                        if (string.IsNullOrWhiteSpace(RCity)) return ResxInfo.NotNull;
                        break;

                    case "RPostCode":
                        if (string.IsNullOrWhiteSpace(RPostCode)) return ResxInfo.NotNull;
                        if (RPostCode.Length > 15) return ResxInfo.Overlength;
                        break;

                    case "RProvince":
                        if (string.IsNullOrWhiteSpace(RProvince)) return ResxInfo.NotNull;
                        if (RProvince.Length > 63) return ResxInfo.Overlength;
                        break;
                }
                return string.Empty;
            }
        }
    }


    public class MainLogistics : JSON.GTA.API.Contract.ILogistics2, IDisposable
    {

        /// <summary>
        /// 构造EUB
        /// </summary>
        /// <param name="isEub"></param>
        /// <param name="logisticName"></param>
        /// <param name="domainName"></param>
        public MainLogistics(
            bool isEub, string logisticName, string domainName
        )
        {
            // These settings are static, so the most recently constructed instance decides IsEUB,
            // DomainName and LogisticsName for every instance.
            Helper.IsEUB = isEub;
            Helper.DomainName = domainName;
            Helper.LogisticsName = logisticName;
        }

        /// <summary>
        /// 物流公司
        /// </summary>
        public JSON.GTA.API.Contract.LogisticsCompany Company
        {
            // The static flag is read on every call, so the result follows whichever instance was
            // constructed last.
            get
            {
                if (Helper.IsEUB)
                {
                    return API.Contract.LogisticsCompany.EUB;
                }
                else
                {
                    return API.Contract.LogisticsCompany.SelreLix;
                }
            }
        }

        /// <summary>
        /// 批量创建订单
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool CreateOrders(ReadOnlyCollection<API.Contract.LogisticsOrder2> datas,
            API.Contract.ShopType type)
        {

            // A dialog opens only if at least one order has both a Receiver and a
            // Receiver.Country, and the full collection is still passed, including orders that
            // lack them. An empty collection, or one with no such order, returns false without
            // showing anything.
            if (datas.Where(d => d.Receiver != null && d.Receiver.Country != null).ToArray().Length > 0)
            {
                if (Helper.IsEUB)
                {
                    return CreateEUBOrders.ShowDialog(datas, type);
                }
                else
                {
                    return CreateOrder.ShowDialog(datas, type);
                }
            }
            return false;
        }



        /// <summary>
        /// 查询物流信息
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public API.Contract.LogisticsResult2 QueryLogisticsInfo(
            API.Contract.LogisticsPackage package, API.Contract.ShopType type)
        {
            // When Helper.ValidationLogin returns false, the method throws before any request is
            // built.
            if (Helper.ValidationLogin())
            {
                using (WebClient wc = new WebClient())
                {
                    // The same timestamp and account are used both for the MD5 signature and in
                    // the body, so one request reads them once.
                    long timestamp = Helper.ToTimestamp();
                    string[] account = Helper.GetClientAccount();
                    string jsonstr = GetJsonStr(timestamp, account, package.TrackingNumber);
                    string json = null;
                    try
                    {
                        // Any failure in the upload, including an HTTP error status that WebClient
                        // raises as an exception, is rethrown as NotFoundServiceException and the
                        // original exception is dropped.
                        json = Encoding.UTF8.GetString(wc.UploadData(string.Format(Helper.doApp, Helper.DomainName), Encoding.UTF8.GetBytes(jsonstr)));
                    }
                    catch
                    {
                        throw new API.Contract.NotFoundServiceException();
                    }
                    Newtonsoft.Json.Linq.JObject jobject = Newtonsoft.Json.Linq.JObject.Parse(json);
                    // A positive ReturnValue is success, and the cNo of record 0 in RecList
                    // becomes the result. Zero or a negative value is passed to
                    // Helper.GetErrorMessage and thrown. A success reply with an empty RecList
                    // throws from the [0] index.
                    int ReturnValue = jobject["ReturnValue"].Value<int>();
                    if (ReturnValue > 0)
                    {
                        return new API.Contract.LogisticsResult2(jobject["RecList"][0]["cNo"].Value<string>(), null);
                    }
                    else
                    {
                        throw new Exception(Helper.GetErrorMessage(ReturnValue.ToString()));
                    }
                }
            }
            else
            {
                throw new Exception("单号不存在");
            }

        }

        /// <summary>
        /// 打印标签
        /// </summary>
        /// <param name="packageList"></param>
        public bool GetPrintLabels(API.Contract.LogisticsPackage[] packageList, API.Contract.ShopType type)
        {
            // Tracking numbers are collected in package order. The result is true only when the
            // chosen label window closes with DialogResult true.
            List<string> BillCodes = new List<string>();
            foreach (API.Contract.LogisticsPackage package in packageList)
            {
                BillCodes.Add(package.TrackingNumber);
            }

            if (Helper.IsEUB)
            {
                return new PrintLabelsEUB(BillCodes.ToArray()).ShowDialog() == true;
            }
            else
            {
                return new PrintLabels(BillCodes.ToArray()).ShowDialog() == true;
            }
        }

        /// <summary>
        /// The method body is empty because the instance holds no disposable members of its own.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 获取Json登陆字符串
        /// </summary>
        /// <returns></returns>
        private string GetJsonStr(long timestamp, string[] account, string orderId)
        {
            // The MD5 signs the account Id, the timestamp and the key joined with no separator, so
            // Id 12, timestamp 1700 and key ab are hashed as the text 121700ab.
            string MD5 = Helper.GenMD5(account[0] + timestamp + account[1], Encoding.UTF8);
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("{\"RequestName\":\"RecList\",");
            // icID and TimeStamp are written unquoted, so the Id must be numeric text for the JSON
            // to parse.
            strBuilder.Append("\"icID\":" + account[0] + ",");
            strBuilder.Append("\"TimeStamp\":" + timestamp + ",");
            strBuilder.Append("\"MD5\":\"" + MD5 + "\",");
            // The request asks for page 1 with up to 100 records, filtered by cqNum.
            strBuilder.Append("\"iPage\":" + "1" + ",");
            strBuilder.Append("\"iPagePer\":" + "100" + ",");
            // orderId is inserted without escaping, so it must contain no double quote or
            // backslash.
            strBuilder.Append("\"cqNum\":\"" + orderId + "\"}");
            return strBuilder.ToString();
        }



    }
}
