/*
 * Runs the SelreLix submit and query over the network. Each test gets a new server on a free local
 * port that accepts account 12 with password secret, saves the same account as the client
 * credentials, and points a MainLogistics at that port. Orders then go through Helper.SubmitOrders
 * and are read back by order number.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JSON.GTA.API.Contract;
using Xunit;

namespace JSON.GTA.Logistics.SelreLix.Tests
{
    /// <summary>
    /// The submit and the query against the stand-in carrier server, started on a free port.
    /// </summary>
    public class CarrierTests : IDisposable
    {
        readonly CarrierServer.Server _server;
        readonly MainLogistics _logistics;

        public CarrierTests()
        {
            int port = FreePort();
            _server = new CarrierServer.Server(port, new[] { "12:secret" });
            _server.Start();
            LogisticsClientHelper.Save(LogisticsCompany.SelreLix, new[] { "12", "secret" });
            _logistics = new MainLogistics(false, "SelreLix", "localhost:" + port);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        static int FreePort()
        {
            // Port 0 makes the operating system choose an unused port; the listener is stopped
            // again so the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static OrderEUB[] ThreeOrders()
        {
            // The third order has an empty receiver, so it fails validation and never reaches the
            // server.
            return new OrderEUB[] {
                new Order(Sample.Order("A1")) { EMSKIND = "EMS" },
                new OrderEUB(Sample.Order("A2")) { EMSKIND = "EUB" },
                new OrderEUB(Sample.Order("A3", "")) { EMSKIND = "EUB" } };
        }

        /// <summary>
        /// The order number goes in the TrackingNumber field; the reply's TrackingNumber is the
        /// number the server assigned at submit, as the first test checks for A1.
        /// </summary>
        string Query(string number)
        {
            return _logistics.QueryLogisticsInfo(new LogisticsPackage { TrackingNumber = number }, ShopType.Default).TrackingNumber;
        }

        [Fact]
        public void SubmitSendsTheValidOrdersAndQueryFindsThem()
        {
            OrderEUB[] orders = ThreeOrders();
            Helper.SubmitOrders(orders);

            Assert.All(orders.Take(2), o => Assert.True(o.IsSubmitted && o.TrackingNumber.StartsWith("LX") && o.ErrorMessage == null));
            Assert.NotEqual(orders[0].TrackingNumber, orders[1].TrackingNumber);
            Assert.Equal(orders[0].TrackingNumber, Query("A1"));
            Assert.False(orders[2].IsSubmitted);
            Assert.Equal(ResxInfo.NotNull, orders[2].ErrorMessage);
            // A3 was never sent, so the server has no such order and the query fails with the
            // message for code 0.
            Exception notFound = Assert.Throws<Exception>(() => Query("A3"));
            Assert.Equal(Helper.GetErrorMessage("0"), notFound.Message);
        }

        [Fact]
        public void AProductErrorOrARefusalKeepsTheOrdersUnsubmitted()
        {
            Order order = new Order(Sample.Order("A1")) { EMSKIND = "EMS" };
            order.ContainProducts[1].DeclareQuantity = 0;
            Helper.SubmitOrders(new[] { order });
            Assert.Equal(order.ContainProducts[1].Error, order.ErrorMessage);

            // The server still expects secret, so this password makes it refuse the whole submit
            // with code -1.
            LogisticsClientHelper.Save(LogisticsCompany.SelreLix, new[] { "12", "wrong" });
            OrderEUB[] orders = ThreeOrders().Take(2).ToArray();
            Helper.SubmitOrders(orders);
            Assert.All(orders, o => Assert.True(!o.IsSubmitted && o.ErrorMessage == Helper.GetErrorMessage("-1")));
        }

        [Fact]
        public void QueryWithNoServerThrowsNotFoundService()
        {
            // With nothing listening on the port, the query fails with NotFoundServiceException.
            _server.Stop();
            Assert.Throws<NotFoundServiceException>(() => Query("A1"));
        }
    }
}
