/*
 * Holds the carrier settings in static fields, builds signed JSON requests for the doApp address
 * and writes AddOrders answers back onto the orders. Request reads the saved account on every call
 * and indexes it without a check, so callers run ValidationLogin first. SubmitOrders validates
 * each pending order and sends the valid ones in a single request. It then matches the answer's
 * records to those orders by position and sets the tracking number, the submitted flag or an error
 * message on each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using JSON.GTA.API.Contract;
using Newtonsoft.Json.Linq;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// 物流服务的设置、签名与请求
    /// </summary>
    public static class Helper
    {
        public static bool IsEUB;
        public static string DomainName;
        public static string LogisticsName;

        /// <summary>
        /// The {0} in these address templates is filled with DomainName.
        /// </summary>
        public const string doApp = "http://{0}/doApp";
        public const string printTypeUri = "http://{0}/labelTypes?r={1}";
        public const string printLabelUri = "http://{0}/getLabel";

        public static long ToTimestamp()
        {
            // Whole seconds since the Unix epoch, in UTC. This value is signed into every request.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static string GenMD5(string text, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Each byte becomes two lowercase hex digits, so the result is always 32
                // characters.
                return string.Concat(md5.ComputeHash(encoding.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The saved account as {id, key}, or null when none is saved.
        /// </summary>
        public static string[] GetClientAccount()
        {
            return LogisticsClientHelper.Get(LogisticsCompany.SelreLix);
        }

        public static bool ValidationLogin()
        {
            // The account window opens only when no account is saved, and its result then decides.
            return GetClientAccount() != null || AskClientAccount();
        }

        /// <summary>
        /// Kept apart from ValidationLogin, so that the check itself names no WPF type.
        /// </summary>
        static bool AskClientAccount()
        {
            return InputClientAccount.ShowWindow();
        }

        public static string GetErrorMessage(string code)
        {
            switch (code)
            {
                case "0":
                    return "单号不存在";
                case "-1":
                    return "授权账号或签名验证失败";
                case "-2":
                    return "物流服务无法识别该请求";
                default:
                    // Codes that are not listed keep their text, so "-3" gives the unknown-error
                    // message ending in -3.
                    return string.Format("物流服务返回未知错误：{0}", code);
            }
        }

        public static void Open(string file)
        {
            Process.Start(file);
        }

        /// <summary>
        /// Posts a request to doApp, signed with the saved account, and gives the answer.
        /// </summary>
        public static JObject Request(string requestName, params JProperty[] content)
        {
            string[] account = GetClientAccount();
            long timestamp = ToTimestamp();
            // The id must parse as a long, or a FormatException is thrown. The signature is the
            // MD5 of id, timestamp and key joined as text: id "7", timestamp 100 and key "k" sign
            // "7100k". The content properties follow these four.
            JObject request = new JObject(new JProperty("RequestName", requestName),
                new JProperty("icID", long.Parse(account[0])),
                new JProperty("TimeStamp", timestamp),
                new JProperty("MD5", GenMD5(account[0] + timestamp + account[1], Encoding.UTF8)), content);
            using (WebClient wc = new WebClient())
            {
                // WebClient.UploadData posts the UTF-8 JSON text. An answer that is not a JSON
                // object throws from JObject.Parse.
                byte[] answer = wc.UploadData(string.Format(doApp, DomainName), Encoding.UTF8.GetBytes(request.ToString()));
                return JObject.Parse(Encoding.UTF8.GetString(answer));
            }
        }

        /// <summary>
        /// Sends the orders not yet submitted in one AddOrders request. An order that fails its
        /// validation, or one of its products', is not sent and gets the failures as ErrorMessage.
        /// </summary>
        public static void SubmitOrders(IEnumerable<OrderEUB> orders)
        {
            List<OrderEUB> sent = new List<OrderEUB>();
            // Orders already submitted are skipped, so a second submit sends only those still
            // pending.
            foreach (OrderEUB item in orders.Where(o => !o.IsSubmitted))
            {
                // The order's own Error may be null or empty. Such entries are dropped when the
                // messages are joined below.
                List<string> errors = new List<string> { item.Error };
                // Only Order carries products. A plain OrderEUB is checked on its own Error alone.
                if (item is Order)
                {
                    errors.AddRange(((Order)item).ContainProducts.Select(p => p.Error));
                }
                string error = string.Join(Environment.NewLine, errors.Where(e => !string.IsNullOrEmpty(e)));
                // An order with errors is not sent, and its other state stays as it was.
                if (error.Length > 0)
                {
                    item.ErrorMessage = error;
                }
                else
                {
                    sent.Add(item);
                }
            }
            // When nothing is valid, no request is made at all.
            if (sent.Count == 0) return;
            try
            {
                JObject answer = Request("AddOrders", new JProperty("RecList", sent.Select(ToRecord)));
                int returnValue = answer["ReturnValue"].Value<int>();
                for (int i = 0; i < sent.Count; i++)
                {
                    // A negative ReturnValue rejects the whole request, so every sent order gets
                    // the same text, for example "授权账号或签名验证失败" for -1. Otherwise the i-th answer
                    // record belongs to the i-th order sent.
                    JToken record = returnValue < 0 ? null : answer["RecList"][i];
                    if (record == null)
                    {
                        sent[i].ErrorMessage = GetErrorMessage(returnValue.ToString());
                    }
                    else if (record["cNo"] != null)
                    {
                        // A record with cNo marks the order submitted and clears any earlier
                        // error.
                        sent[i].TrackingNumber = record["cNo"].Value<string>();
                        sent[i].IsSubmitted = true;
                        sent[i].ErrorMessage = null;
                    }
                    else
                    {
                        sent[i].ErrorMessage = record["cMess"].Value<string>();
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing field, a short RecList or a network error lands here. It overwrites
                // the message of every sent order, including any already marked submitted in the
                // loop above, whose IsSubmitted stays true.
                sent.ForEach(o => o.ErrorMessage = ex.Message);
            }
        }

        static JObject ToRecord(OrderEUB item)
        {
            // Country is sent as the country's code, or null when no country is set.
            JObject record = new JObject {
                { "NUM", item.NUM }, { "EMSKIND", item.EMSKIND }, { "Receiver", item.Receiver },
                { "Country", item.Rcountry == null ? null : item.Rcountry.Code },
                { "Street1", item.Street1 }, { "Street2", item.Street2 }, { "RCity", item.RCity },
                { "RProvince", item.RProvince }, { "RPostCode", item.RPostCode }, { "RPhone", item.RPhone },
                { "RSMS", item.RSMS }, { "REmail", item.REmail }, { "RuinitName", item.RuinitName }, { "Memo", item.Memo } };
            Order order = item as Order;
            if (order == null)
            {
                // A plain OrderEUB sends one goods line built from its own declaration fields.
                record["Goods"] = new JArray(Goods(item.CGoods, item.CGoodsA, item.FPrice, item.IQuantity, item.FWeight));
            }
            else
            {
                record["NLanguage"] = order.NLanguage == null ? null : order.NLanguage.Value;
                record["ItemType"] = order.ItemType == null ? null : order.ItemType.Value;
                record["NpayWay"] = order.NpayWay == null ? null : order.NpayWay.Value;
                // An Order sends one goods line per product, and its three choices are sent by
                // their Value or as null.
                record["Goods"] = new JArray(order.ContainProducts.Select(p => Goods(p.DeclareNameCn, p.DeclareNameEn, p.DeclarePrice, p.DeclareQuantity, p.DeclareWeight)));
            }
            return record;
        }

        static JObject Goods(string cnName, string enName, double price, int quantity, double weight)
        {
            return new JObject { { "CnName", cnName }, { "EnName", enName }, { "Price", price }, { "Quantity", quantity }, { "Weight", weight } };
        }
    }
}
