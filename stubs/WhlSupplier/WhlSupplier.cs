// Stand-in for the WHL supplier's server, which can't be had here. It answers the availability,
// book and cancel queries that HotelSources.WHL posts, computed from inventory.xml beside it.
// Start: dotnet run --project stubs/WhlSupplier [prefix], by default http://localhost:8085/.
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;
using WhlSupplier;

string prefix = args.Length > 0 ? args[0] : "http://localhost:8085/";
WhlSupplierServer server = new WhlSupplierServer(prefix);
server.Start();
Console.WriteLine("WHL supplier stand-in listening on " + prefix);
Thread.Sleep(Timeout.Infinite);

namespace WhlSupplier
{
    public class WhlSupplierServer : IDisposable
    {
        private static readonly string[] RoomTypes = { "sgl", "dbl", "trp", "qud" };
        private readonly HttpListener listener = new HttpListener();
        private readonly XElement inventory = XElement.Load(Path.Combine(AppContext.BaseDirectory, "inventory.xml"));
        private readonly HashSet<string> searches = new HashSet<string>();
        private readonly Dictionary<string, XElement> bookings = new Dictionary<string, XElement>();
        private int lastSearch, lastBooking, lastCancel;

        public WhlSupplierServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                string query;
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    query = reader.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Answer(query));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer);
                context.Response.Close();
            }
        }

        private string Answer(string text)
        {
            try
            {
                XElement envelope = XElement.Parse(text);
                XElement header = envelope.Element("header"), account = inventory.Element("account");
                if (new[] { "actor", "user", "password" }.Any(o => (string)header?.Element(o) != (string)account.Attribute(o)))
                    return Envelope(Error("authentication failed"));

                XElement query = envelope.Element("query");
                switch ((string)query?.Attribute("type"))
                {
                    case "availability": return Envelope(Availability(query));
                    case "book": return Envelope(Book(query));
                    case "cancel": return Envelope(Cancel(query));
                    default: return Envelope(Error("unknown query type"));
                }
            }
            catch (Exception ex)
            {
                return Envelope(Error("bad query: " + ex.Message));
            }
        }

        private static string Envelope(XElement content)
        {
            return new XElement("envelope", content).ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Error(string text)
        {
            return new XElement("error", text);
        }

        private XElement Availability(XElement query)
        {
            DateTime checkin = (DateTime)query.Element("checkin").Attribute("date");
            int nights = ((DateTime)query.Element("checkout").Attribute("date") - checkin).Days;
            string city = (string)query.Element("city")?.Attribute("code");
            HashSet<string> ids = query.Elements("hotel").Select(o => (string)o.Attribute("id")).ToHashSet();
            IEnumerable<XElement> hotels = city != null
                ? inventory.Elements("city").Where(o => (string)o.Attribute("code") == city).Elements("hotel")
                : inventory.Descendants("hotel").Where(o => ids.Contains((string)o.Attribute("code")));

            // each room asked: its type from the occupancy and the number of children in an extra bed
            var asked = query.Element("details").Elements("room").Select(o => new
            {
                Type = RoomTypes[(int)o.Attribute("occupancy") - 1],
                Children = (string)o.Attribute("extrabed") == "true" ? ((string)o.Attribute("age")).Split('-').Length : 0
            }).ToList();

            List<XElement> found = new List<XElement>();
            foreach (XElement hotel in hotels)
            {
                XElement[] agreements = hotel.Elements("agreement")
                    .Where(a => asked.All(r => a.Element("rates").Attribute(r.Type) != null))
                    .Select(a => new XElement("agreement",
                        a.Attributes().Where(o => o.Name != "deadline_days"),
                        new XAttribute("total", (nights * asked.Sum(r => (decimal)a.Element("rates").Attribute(r.Type))).ToString("0.00", CultureInfo.InvariantCulture)),
                        new XAttribute("deadline", checkin.AddDays(-(int)a.Attribute("deadline_days")).ToString("yyyy-MM-dd")),
                        a.Elements("remark").Any() ? new XElement("remarks", a.Elements("remark")) : null,
                        asked.GroupBy(r => r).Select(g => new XElement("room",
                            new XAttribute("type", g.Key.Type), new XAttribute("required", g.Count()),
                            g.Key.Children > 0 ? new XAttribute("occupancyChild", g.Key.Children) : null))))
                    .ToArray();
                if (agreements.Length > 0)
                    found.Add(new XElement("hotel", hotel.Attributes(), agreements));
            }
            if (found.Count == 0)
                return new XElement("response", "No hotel available");

            string number = (++lastSearch).ToString();
            searches.Add(number);
            return new XElement("response", new XElement("search", new XAttribute("number", number)), found);
        }

        private XElement Book(XElement query)
        {
            if (!searches.Contains((string)query.Element("search")?.Attribute("number")))
                return Error("unknown search number");

            XElement hotel = query.Element("hotel");
            XElement agreement = inventory.Descendants("hotel").Where(o => (string)o.Attribute("code") == (string)hotel.Attribute("code"))
                .Elements("agreement").FirstOrDefault(o => (string)o.Attribute("id") == (string)hotel.Attribute("agreement"));
            if (agreement == null)
                return Error("unknown hotel or agreement");

            List<XElement> rooms = query.Element("details").Elements("room").ToList();
            if (rooms.Count == 0 || rooms.Any(o => !agreement.Element("rates").Attributes().Any(r => r.Name.LocalName == (string)o.Attribute("type"))))
                return Error("room type not offered by the agreement");

            string reference = "BK" + ++lastBooking;
            bookings[reference] = query;
            return new XElement("response", new XElement("reference", new XAttribute("code", reference)));
        }

        private XElement Cancel(XElement query)
        {
            string reference = (string)query.Element("reference")?.Attribute("code") ?? string.Empty;
            if (!bookings.TryGetValue(reference, out XElement booking) || booking.Attribute("cancelled") != null)
                return Error("no open booking " + reference);

            string cancellation = "CX" + ++lastCancel;
            booking.SetAttributeValue("cancelled", cancellation);
            return new XElement("response", new XElement("reference", new XAttribute("code", cancellation)));
        }
    }
}
