using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using HotelBookingEngine;
using HotelSources;
using WhlSupplier;
using Xunit;

namespace Backend.Tests
{
    public sealed class SupplierFixture : IDisposable
    {
        private readonly WhlSupplierServer server;

        public SupplierFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new WhlSupplierServer("http://localhost:" + port + "/");
            server.Start();
            // the stand-in answers on pool threads while WHL's parallel searches block theirs
            ThreadPool.SetMinThreads(64, 64);
            WHL.HotelActionURL = "http://localhost:" + port + "/call.php";
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    public class WhlTests : IClassFixture<SupplierFixture>
    {
        /// <summary>
        /// Check-in is twenty days ahead, so a deadline a few days before it still lies in the
        /// future and gives free cancellation.
        /// </summary>
        private static readonly DateTime CheckIn = DateTime.Today.AddDays(20);
        private readonly IHotel hotel = new WHL();

        private static List<AgentSupplierMapping> Account()
        {
            return new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierName = "WHL", UserName = "gtuser", Password = "gtpass", ClientId = "GTAGENT" } };
        }

        private static RoomStayCandidatesType Room(int adults, string childAges = null)
        {
            // The child count comes from the ages: "5,9" gives 2.
            List<GuestCount> guests = new List<GuestCount> { new GuestCount { PaxCode = "10", Count = adults } };
            if (childAges != null)
                guests.Add(new GuestCount { PaxCode = "8", Count = childAges.Split(',').Length, Age = childAges });
            return new RoomStayCandidatesType { GuestCounts = guests.ToArray() };
        }

        private static HotelSearchRQ SearchRQ(string cities, params RoomStayCandidatesType[] rooms)
        {
            // A fresh TraceId keeps each test's log file and booking folder apart. With no rooms
            // given, the party is two adults in one room and two adults plus a five-year-old in
            // another.
            return new HotelSearchRQ
            {
                TraceId = Guid.NewGuid().ToString("N"),
                EchoToken = "SEARCH",
                AgentSupplierMapping = Account(),
                GeneralInfo = new GeneralInfo { ClientNationality = "GB", RequestedCurrency = "EUR" },
                CurrencyConversion = new List<CurrencyConversion> { new CurrencyConversion { FromCurrency = "GBP", CurrentConversionFactor = 1.2m } },
                Agent = new Agent { UserName = "agent1", PrePaymentDeadline = 2 },
                Request = new Request
                {
                    HotelCity = new HotelCity { WhlCode = cities, CountryCode = "GB", GTCityId = "100", CityName = "London" },
                    StayDateRange = new StayDateRange { Start = CheckIn, End = CheckIn.AddDays(3) },
                    Rooms = rooms.Length > 0 ? rooms : new[] { Room(2), Room(2, "5") }
                }
            };
        }

        private HotelSearchRS Search(HotelSearchRQ request, IHotel searcher = null)
        {
            // Both lists are created first because Search adds to them.
            HotelSearchRS response = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new Filter() };
            (searcher ?? hotel).Search(request, ref response);
            return response;
        }

        private HotelRoomRS Price(HotelSearchRQ request, string hotelId)
        {
            // Price returns XML text, so it is deserialised before fields are compared.
            return (HotelRoomRS)new XmlSerializer(typeof(HotelRoomRS)).Deserialize(new StringReader(hotel.Price(request, hotelId)));
        }

        private static string Log(string traceId)
        {
            // Reads the per-trace log file that Audit appends to.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Audit", "Logs", "Log_" + traceId + ".txt"));
        }

        private HotelBookRQ BookRQ(HotelSearchRQ search, string roomTypeCode)
        {
            // The same adult instance fills every adult slot.
            Guest adult = new Guest { Title = "Mr", FirstName = "John", LastName = "Smith", Age = 40 };
            // Books GT1001|H1001 on the search's trace and agent, with two rooms that match
            // SearchRQ's default party.
            return new HotelBookRQ
            {
                TraceId = search.TraceId,
                FileBookingId = "FB" + search.TraceId,
                AgentSupplierMapping = search.AgentSupplierMapping,
                GeneralInfo = search.GeneralInfo,
                Agent = search.Agent,
                StayDateRange = search.Request.StayDateRange,
                Accommodation = new Accommodation { HotelId = "GT1001|H1001", RoomTypeCode = roomTypeCode },
                Rooms = new[]
                {
                    new BookRoom { TotalAdult = 2, Adults = new[] { adult, adult } },
                    new BookRoom { TotalAdult = 2, TotalChild = 1, Adults = new[] { adult, adult }, Childs = new[] { new Guest { Title = "Miss", FirstName = "Amy", LastName = "Smith", Age = 5 } } }
                }
            };
        }

        private HotelBookRS BookTwoRooms(HotelSearchRQ search)
        {
            // The search runs first on the same trace, and then the first room type Price offers
            // is booked.
            Search(search);
            string roomTypeCode = Price(search, "GT1001|H1001").RoomTypes[0].RoomTypeCode;
            return (HotelBookRS)new XmlSerializer(typeof(HotelBookRS)).Deserialize(new StringReader(hotel.Book(BookRQ(search, roomTypeCode))));
        }

        [Fact]
        public void Search_OneCity_PricesEachHotelFromItsCheapestAgreement()
        {
            // Both London hotels come back in inventory order. Each stay is priced from its
            // cheapest agreement, while Meals lists every board the hotel offers.
            HotelSearchRS response = Search(SearchRQ("LON"));

            Assert.Equal(new[] { "GT1001|H1001", "GT1002|H1002" }, response.HotelStays.Select(o => o.BasicPropertyInfo.HotelCode));
            Assert.Equal(720.00m, response.HotelStays[0].TotalAmount);
            Assert.Equal("BB,RO", response.HotelStays[0].BasicPropertyInfo.Meals);
            // Ratings appear in the order first seen: the first hotel has 4 stars, the second 3.
            Assert.Equal("4,3", response.Filter.HotelRating);
            Assert.Equal("BB,RO", response.Filter.Meals);
        }

        [Fact]
        public void Search_TwoCities_GivesStaysFromBoth()
        {
            // Stays from every listed city are merged into one response.
            HotelSearchRS response = Search(SearchRQ("LON,EDI"));

            Assert.Contains(response.HotelStays, o => o.BasicPropertyInfo.HotelCode == "GT1001|H1001");
            Assert.Contains(response.HotelStays, o => o.BasicPropertyInfo.HotelCode == "GT2001|H2001");
        }

        [Fact]
        public void Search_SameTraceWithMealType_FiltersTheKeptAnswer()
        {
            HotelSearchRQ request = SearchRQ("LON");
            Search(request);
            // Reusing the TraceId with a MealType makes the second search filter the first one's
            // kept answer. The matching stay's code gains a |BB suffix, and it takes the breakfast
            // price.
            request.Request.MealType = "BB";

            HotelSearchRS response = Search(request);

            Assert.Equal(new[] { "GT1001|H1001|BB" }, response.HotelStays.Select(o => o.BasicPropertyInfo.HotelCode));
            Assert.Equal(864.00m, response.HotelStays[0].TotalAmount);
        }

        [Fact]
        public void Search_TwoAgentsAtOnce_EachSendsItsOwnCredentials()
        {
            // done is shared with another thread, so it is read and written through Volatile.
            bool done = false;
            Task otherAgent = Task.Run(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    // A separate WHL instance keeps searching with a wrong password while the main
                    // search runs. It must always get no stays, and the main search must still get
                    // all of its own, so the two agents' credentials never mix.
                    HotelSearchRQ wrongPassword = SearchRQ("LON");
                    wrongPassword.AgentSupplierMapping[0].Password = "wrong";
                    Assert.Empty(Search(wrongPassword, new WHL()).HotelStays);
                }
            });

            // Thirty copies of LON, each giving two stays, so 60 stays are expected.
            HotelSearchRS response = Search(SearchRQ(string.Join(",", Enumerable.Repeat("LON", 30))));
            Volatile.Write(ref done, true);
            otherAgent.Wait();

            Assert.Equal(60, response.HotelStays.Count);
        }

        [Fact]
        public void Price_GivesRoomTypesAfterSearchAndOnItsOwn()
        {
            HotelSearchRQ request = SearchRQ("LON");
            Search(request);

            // Price after a search on the same trace returns the hotel's room types with combined
            // descriptions for both rooms.
            HotelRoomRS rooms = Price(request, "GT1001|H1001");

            Assert.Equal("GT1001|H1001", rooms.HotelCode);
            RoomsType breakfast = rooms.RoomTypes.Single(o => o.FilterMealType == "BB");
            Assert.Equal("2 x Double Room-Standard", breakfast.RoomType);
            Assert.Equal("2 x Overnight and breakfast-English", breakfast.BoardBasis);
            // The room type code must keep this shape: two ^-joined room parts, then the hotel
            // code and a Base64 tail.
            Assert.Matches(@"^LON\|A1001\|\d+\|dbl\^LON\|A1001\|\d+\|dbl-1\|H1001\|0\|[A-Za-z0-9+/=]+$", breakfast.RoomTypeCode);
            Assert.Equal(864.00m, breakfast.TotalPrice);
            // Five days before check-in means the supplier deadline is three days out, moved
            // earlier by the agent's two prepayment days.
            Assert.Equal("Free CXL until " + CheckIn.AddDays(-5).ToString("dd/MM/yyyy"), breakfast.CnxPolicy);
            CancelPenaltyType penalty = Assert.Single(breakfast.CancelPolicies.CancelPenalties);
            Assert.Equal(CheckIn.AddDays(-5), penalty.Start);
            // The single penalty charges the whole room price.
            Assert.Equal(864m, penalty.AmountPercent.Amount);

            // The EchoToken PRICE together with a HotelRef prices one hotel without an earlier
            // search on this trace.
            HotelSearchRQ alone = SearchRQ("LON");
            alone.EchoToken = "PRICE";
            alone.Request.HotelRef = new HotelRef { HotelId = "GT1002|H1002" };
            RoomsType nonRefundable = Assert.Single(Price(alone, "GT1002|H1002").RoomTypes);
            // For this hotel the shifted deadline has already passed, so it is non-refundable and
            // its penalty starts today.
            Assert.Equal("Non Refundable", nonRefundable.CnxPolicy);
            Assert.Equal(DateTime.Today, nonRefundable.CancelPolicies.CancelPenalties[0].Start);
        }

        [Fact]
        public void Book_TwoRoomsWithChildInExtraBed_Succeeds()
        {
            HotelSearchRQ search = SearchRQ("LON");

            HotelBookRS booking = BookTwoRooms(search);

            Assert.Equal("Success", booking.Status);
            Assert.StartsWith("BK", booking.SupplierRef);
            // A booking also writes BookingDetail.xml into a folder named after the file booking
            // id.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Audit", "Bookings", "FB" + search.TraceId, "BookingDetail.xml")));
        }

        [Fact]
        public void Cancel_ConfirmsAHeldBookingAndRefusesAnUnknownOne()
        {
            HotelSearchRQ search = SearchRQ("LON");
            // Books first so that a real supplier reference exists for the cancel.
            HotelCancelRQRS cancel = new HotelCancelRQRS { TraceId = search.TraceId, FileBookingId = "FB" + search.TraceId, AgentSupplierMapping = Account(), SupplierRef = BookTwoRooms(search).SupplierRef };

            HotelCancelRQRS cancelled = (HotelCancelRQRS)new XmlSerializer(typeof(HotelCancelRQRS)).Deserialize(new StringReader(hotel.CancelBookingRQRS(cancel)));

            Assert.Equal("Confirmed", cancelled.CancelStatus);
            Assert.StartsWith("CX", cancelled.CancelId);
            // An unknown reference is answered with plain text rather than XML.
            cancel.SupplierRef = "BK-UNKNOWN";
            Assert.Equal("No Reference Found!", hotel.CancelBookingRQRS(cancel));
        }

        [Fact]
        public void CodeLookups_NameKnownCodesAndPassUnknownOnes()
        {
            WHL whl = new WHL();

            // Known supplier codes map to names, spelt as the lookups return them. An unknown code
            // such as ZZ comes back unchanged.
            Assert.Equal("historycal", whl.description("H"));
            Assert.Equal("safe box", whl.Facilities("safe"));
            Assert.Equal("Overnight and breakfast", whl.RoomMealType("RB"));
            Assert.Equal("English", whl.getMealType("E"));
            Assert.Equal("City center", whl.getLocation("01"));
            Assert.Equal("ZZ", whl.getMealType("ZZ"));
        }

        [Fact]
        public void MissingCredentialsOrHotels_GiveNoStays()
        {
            HotelSearchRQ noAccount = SearchRQ("LON");
            noAccount.AgentSupplierMapping = new List<AgentSupplierMapping>();
            Assert.Empty(Search(noAccount).HotelStays);
            // Without an account, search gives no stays, Book returns an empty string and the
            // trace log records "Credentials Not Found".
            Assert.Equal(string.Empty, hotel.Book(BookRQ(noAccount, "LON|A1001|1|dbl|H1001|0|x")));
            Assert.Contains("Credentials Not Found", Log(noAccount.TraceId));

            HotelSearchRQ emptyCity = SearchRQ("GLA");
            Assert.Empty(Search(emptyCity).HotelStays);
            Assert.Contains("supplier interation failed", Log(emptyCity.TraceId));
        }

        [Fact]
        public void MapHotelBoardBasis_KeepsMasterCodesAndMapsMealNames()
        {
            // Master codes in any case are upper-cased, the two no-breakfast names map to RO in
            // any case, and other names map to BB.
            Assert.Equal("HB", MapHotelBoardBasis.GetMappedBoardBasis("hb"));
            Assert.Equal("RO", MapHotelBoardBasis.GetMappedBoardBasis("NO BREAKFAST"));
            Assert.Equal("RO", MapHotelBoardBasis.GetMappedBoardBasis("Self Catering"));
            Assert.Equal("BB", MapHotelBoardBasis.GetMappedBoardBasis("Continental"));
            Assert.True(MapHotelBoardBasis.IsMasterBoardBasis("ai"));
            Assert.False(MapHotelBoardBasis.IsMasterBoardBasis("Continental"));
        }

        [Fact]
        public void GetCnxPolicy_IsNonRefundableOnceTheDeadlineLessPrepaymentIsReached()
        {
            // A deadline two days out less two prepayment days is today, which already counts as
            // non-refundable. Three days out leaves free cancellation until tomorrow.
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(DateTime.Today.AddDays(2), 2));
            Assert.Equal("Free CXL until " + DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), CancelPolicy.getCnxPolicy(DateTime.Today.AddDays(3), 2));
        }
    }
}
