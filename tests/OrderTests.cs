/*
 * Checks how the order types are built from a LogisticsOrder2, validated and reset. Sample.Order
 * supplies a US order with two product lines, the second without a declared weight. The OrderEUB,
 * OrderProduct and Order tests start from it or from a single product line, edit fields, and check
 * the per-field messages, the joined Error text and Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JSON.GTA.API.Contract;
using Xunit;

namespace JSON.GTA.Logistics.SelreLix.Tests
{
    static class Sample
    {
        public static LogisticsOrder2 Order(string number, string receiver = "Bob")
        {
            return new LogisticsOrder2
            {
                Number = number,
                Receiver = new LogisticsReceiver { Name = receiver, Country = new Country2 { Code = "US" }, Street = "1 Main St", City = "New York", Province = "NY", Postcode = "10001" },
                OldLogistics = new LogisticsPackage(),
                TradeNameCN = "杯子", TradeName = "Cup", DeclareValue = 5, DeclareWeight = 0.2, Quantity = 1,
                Products = new List<LogisticsProduct2> {
                    new LogisticsProduct2 { TradeNameCn = "杯子", TradeNameEn = "Cup", DeclareValue = 2.5, DeclareWeight = 0.2, Quantity = 4 },
                    new LogisticsProduct2 { TradeNameCn = "盘子", TradeNameEn = "Plate", DeclareValue = 3, Quantity = 1 } }
            };
        }
    }

    public class OrderEUBTests
    {
        [Fact]
        public void ResetCopiesTheSourceAndUndoesAnEdit()
        {
            OrderEUB order = new OrderEUB(Sample.Order("A1"));
            // OrderEUB copies the number, receiver, address parts, English trade name, declared
            // value and quantity of the source.
            Assert.Equal(new object[] { "A1", "Bob", "US", "New York", "10001", "Cup", 5.0, 1 },
                new object[] { order.NUM, order.Receiver, order.Rcountry.Code, order.RCity, order.RPostCode, order.CGoodsA, order.FPrice, order.IQuantity });
            order.Receiver = "";
            // Reset copies the source again, so the blank receiver is replaced and the order has
            // no error text, an empty string rather than null.
            order.Reset();
            Assert.Equal("Bob", order.Receiver);
            Assert.Equal("", order.Error);
        }

        [Fact]
        public void ValidationFlagsEmptyAndOverlengthFieldsAndErrorJoinsThem()
        {
            OrderEUB order = new OrderEUB(Sample.Order("A1"));
            // 63 characters is accepted; 64, set below, is the first overlength value.
            order.Receiver = new string('a', 63);
            Assert.Equal("", order["Receiver"]);
            order.Receiver = new string('a', 64);
            // A single space counts as empty, like null for the province below.
            order.RCity = " ";
            order.RPostCode = new string('1', 16);
            order.RProvince = null;
            Assert.Equal(ResxInfo.Overlength, order["Receiver"]);
            // Error joins the field messages with new lines, here in the order receiver, city,
            // postcode, province.
            Assert.Equal(string.Join(Environment.NewLine, ResxInfo.Overlength, ResxInfo.NotNull, ResxInfo.Overlength, ResxInfo.NotNull), order.Error);
        }
    }

    public class OrderProductTests
    {
        [Fact]
        public void DeclaredPriceIsUnitValueTimesQuantityAndMissingWeightIsDefaulted()
        {
            List<LogisticsProduct2> lines = Sample.Order("A1").Products;
            OrderProduct product = new OrderProduct(lines[0]);
            // 2.5 declared per unit times quantity 4 gives 10.
            Assert.Equal(10.0, product.DeclarePrice);
            Assert.Equal(0.2, product.DeclareWeight);
            // The second line has no weight, so 0.3 is used.
            Assert.Equal(0.3, new OrderProduct(lines[1]).DeclareWeight);
        }

        [Fact]
        public void ErrorIsNullWhenValidAndJoinsTheFailuresOtherwise()
        {
            OrderProduct product = new OrderProduct(new LogisticsProduct2 { TradeNameEn = "Cup", DeclareValue = 1, Quantity = 1 });
            Assert.Null(product.Error);
            product.DeclareNameEn = "";
            product.DeclareQuantity = 0;
            // Product failures are joined with 、, the name message before the quantity message.
            Assert.Equal(string.Format(Formats.NotNull, Keywords.DeclareNameEn) + "、" + string.Format(Formats.GreaterThanZero, Keywords.DeclareQuantity), product.Error);
            // With no declared value the price is 0 × 1 = 0, which fails the greater-than-zero
            // rule.
            Assert.Equal(string.Format(Formats.GreaterThanZero, Keywords.DeclarePrice), new OrderProduct(new LogisticsProduct2 { TradeNameEn = "Cup", Quantity = 1 }).Error);
        }
    }

    public class OrderTests
    {
        [Fact]
        public void AnOrderHasAProductPerLineAndResetUndoesAnEdit()
        {
            Order order = new Order(Sample.Order("A1"));
            Assert.Equal(new[] { "Cup", "Plate" }, order.ContainProducts.Select(p => p.DeclareNameEn));
            order.ContainProducts[0].DeclareNameEn = "Mug";
            order.ContainProducts.RemoveAt(1);
            // Reset rebuilds the list from the source lines, undoing both the renamed product and
            // the removed one.
            order.Reset();
            Assert.Equal(new[] { "Cup", "Plate" }, order.ContainProducts.Select(p => p.DeclareNameEn));
        }
    }
}
