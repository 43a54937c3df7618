// Stand-in for the host program's assembly JSON.GTA.API.Contract: only the contract types and the
// account store that the plug-in uses, written from their callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JSON.GTA.API.Contract
{
    public enum LogisticsCompany { EUB, SelreLix }

    public enum ShopType { Default }

    public interface ILogistics2
    {
        LogisticsCompany Company { get; }
        bool CreateOrders(ReadOnlyCollection<LogisticsOrder2> datas, ShopType type);
        LogisticsResult2 QueryLogisticsInfo(LogisticsPackage package, ShopType type);
        bool GetPrintLabels(LogisticsPackage[] packageList, ShopType type);
    }

    public class LogisticsOrder2
    {
        public string Number { get; set; }
        public LogisticsReceiver Receiver { get; set; }
        public string Remark { get; set; }
        public LogisticsPackage OldLogistics { get; set; }
        public string TradeNameCN { get; set; }
        public string TradeName { get; set; }
        public double DeclareValue { get; set; }
        public double DeclareWeight { get; set; }
        public int Quantity { get; set; }
        public List<LogisticsProduct2> Products { get; set; }
    }

    public class LogisticsReceiver
    {
        public string Name { get; set; }
        public Country2 Country { get; set; }
        public string Street { get; set; }
        public string Tel { get; set; }
        public string Mobile { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Email { get; set; }
        public string Postcode { get; set; }
    }

    public class LogisticsProduct2
    {
        public double? DeclareValue { get; set; }
        public double? DeclareWeight { get; set; }
        public int Quantity { get; set; }
        public string TradeNameCn { get; set; }
        public string TradeNameEn { get; set; }
    }

    public class LogisticsPackage
    {
        public string TrackingNumber { get; set; }
    }

    public class LogisticsResult2
    {
        public LogisticsResult2(string trackingNumber, string message)
        {
            TrackingNumber = trackingNumber;
            Message = message;
        }

        public string TrackingNumber { get; private set; }
        public string Message { get; private set; }
    }

    public class NotFoundServiceException : Exception
    {
        public NotFoundServiceException() : base("无法连接物流服务。") { }
    }

    public class Country2
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The countries that this machine's RegionInfo knows, one per two-letter code.
    /// </summary>
    public class Country2Collection : List<Country2>
    {
        public static readonly Country2Collection Current = Load();

        static Country2Collection Load()
        {
            Country2Collection countries = new Country2Collection();
            var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .GroupBy(r => r.TwoLetterISORegionName)
                .OrderBy(g => g.Key);
            foreach (var region in regions)
            {
                countries.Add(new Country2 { Code = region.Key, Name = region.First().DisplayName });
            }
            return countries;
        }
    }

    /// <summary>
    /// Keeps each company's account in a small file under the user's local application data.
    /// </summary>
    public static class LogisticsClientHelper
    {
        static string PathOf(LogisticsCompany company)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JSON.GTA", company + ".account");
        }

        public static void Save(LogisticsCompany company, string[] values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(company)));
            File.WriteAllLines(PathOf(company), values);
        }

        public static string[] Get(LogisticsCompany company)
        {
            return File.Exists(PathOf(company)) ? File.ReadAllLines(PathOf(company)) : null;
        }
    }
}
