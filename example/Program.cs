// The host program's part, and no more: it saves the account and creates and calls MainLogistics as
// the order-management program does.
//   Example.exe <domain> account <id> <key>
//   Example.exe <domain> query <number>...
//   Example.exe <domain> create [--eub]            (WPF: Windows only)
//   Example.exe <domain> print <number>... [--eub] (WPF: Windows only)
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using JSON.GTA.API.Contract;

namespace JSON.GTA.Logistics.SelreLix.Example
{
    /// <summary>
    /// Saves an account or drives MainLogistics from the command line, one command per run.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // Drops the domain, the command and every --eub flag, so for "Example.exe host query A
            // --eub B" values is {A, B}.
            string[] values = args.Skip(2).Where(a => a != "--eub").ToArray();
            // Any command other than account and query falls to default, and OnWpfThread treats
            // everything except create as print.
            switch (args[1])
            {
                case "account":
                    // Each value is written as one line. Helper.GetClientAccount reads the first
                    // as the numeric id and the second as the key.
                    LogisticsClientHelper.Save(LogisticsCompany.SelreLix, values);
                    break;
                case "query":
                    // Passes false here, where the default branch passes whether --eub was given,
                    // so query never uses that flag.
                    MainLogistics logistics = new MainLogistics(false, "SelreLix", args[0]);
                    foreach (string number in values)
                    {
                        try
                        {
                            // Each number is queried on its own, so a failure prints its message
                            // and the loop goes on to the next number.
                            Console.WriteLine("{0}: {1}", number, logistics.QueryLogisticsInfo(new LogisticsPackage { TrackingNumber = number }, ShopType.Default).TrackingNumber);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("{0}: {1}", number, ex.Message);
                        }
                    }
                    break;
                default:
                    // Contains searches every argument, the domain and the command included.
                    OnWpfThread(args[1], values, new MainLogistics(args.Contains("--eub"), "SelreLix", args[0]));
                    break;
            }
        }

        /// <summary>
        /// create and print open the plug-in's windows, on an STA thread with a WPF Application.
        /// </summary>
        static void OnWpfThread(string command, string[] numbers, MainLogistics logistics)
        {
            Thread thread = new Thread(() =>
            {
                // Creating the Application sets Application.Current, which the plug-in's windows
                // use to show themselves and to marshal calls through its Dispatcher.
                new Application();
                Console.WriteLine(command == "create"
                    ? logistics.CreateOrders(new ReadOnlyCollection<LogisticsOrder2>(SampleOrders()), ShopType.Default)
                    : logistics.GetPrintLabels(numbers.Select(n => new LogisticsPackage { TrackingNumber = n }).ToArray(), ShopType.Default));
            });
            // WPF windows need an STA thread, and the apartment state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Main waits here until the command has run on the STA thread and its result is
            // printed.
            thread.Join();
        }

        /// <summary>
        /// Builds two identical sample orders, S1001 and S1002, to a US receiver. First throws if
        /// this machine's country list has no US entry. The coaster has no DeclareWeight, so that
        /// value stays null.
        /// </summary>
        static List<LogisticsOrder2> SampleOrders()
        {
            return new[] { "S1001", "S1002" }.Select(number => new LogisticsOrder2
            {
                Number = number,
                Receiver = new LogisticsReceiver { Name = "John Smith", Country = Country2Collection.Current.First(c => c.Code == "US"), Street = "1 Main St", City = "New York", Province = "NY", Postcode = "10001", Tel = "2125550100" },
                OldLogistics = new LogisticsPackage(),
                TradeNameCN = "马克杯", TradeName = "Mug", DeclareValue = 8, DeclareWeight = 0.4, Quantity = 2,
                Products = new List<LogisticsProduct2> {
                    new LogisticsProduct2 { TradeNameCn = "马克杯", TradeNameEn = "Mug", DeclareValue = 4, DeclareWeight = 0.4, Quantity = 2 },
                    new LogisticsProduct2 { TradeNameCn = "杯垫", TradeNameEn = "Coaster", DeclareValue = 1, Quantity = 4 } }
            }).ToList();
        }
    }
}
