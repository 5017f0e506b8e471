/*
 * Connects the hotel booking engine to one XML-over-HTTP hotel supplier. Availability, booking,
 * cancellation and tracking envelopes are built as strings, posted by GetSupplierRS, and the
 * replies are mapped into the engine's search, room, booking and cancel types. Search and Price
 * keep their working state in instance fields: getCredentials fills the header credentials, and
 * _searchRequest, traceid and ConversionRate are set before GetSearchRQ, GetSearchRS or GetRoomRS
 * read them. Each search response is archived through Audit under a key built from the trace id,
 * and later meal-filter and Price calls re-parse that archive instead of calling the supplier
 * again. The room type codes that GetRoomRS assembles are positional pipe- and caret-delimited
 * strings that GetBookingRQ splits back apart, so both sides must change together.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml;
using System.Net;
using System.IO;
using Core;
using HotelBookingEngine;
using System.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HotelSources
{
    /// <summary>
    /// The fields below are written by the public entry points and read by the private helpers, so
    /// a helper sees whatever the latest call on this instance stored there.
    /// </summary>
    public class WHL : IHotel
    {
        /// <summary>
        /// Header credentials are filled by getCredentials through ref parameters and concatenated
        /// into the actor, user and password elements of every envelope; they stay empty until a
        /// lookup succeeds.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        public string _ClientId = string.Empty;
        /// <summary>
        /// Every query type (availability, book, cancel, get_deadline, track) is posted to this one
        /// endpoint; only the type attribute of the query element tells the supplier which
        /// operation is meant.
        /// </summary>
        public static string HotelActionURL = "https://kalima.worldwidehotelink.com/call.php";

        /// <summary>
        /// Set by Search and Price before any envelope is built or parsed. GetSearchRS fills its
        /// dsHotelData when it is missing, and GetRoomRS replaces dsHotelData with the single-hotel
        /// lookup.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Multiplier applied to supplier totals. It starts at 1 and is replaced by the GBP
        /// conversion factor when the requested currency is not GBP; for example, a total of 100.00
        /// with factor 1.25 becomes 125.00.
        /// </summary>
        private decimal ConversionRate = 1;
        /// <summary>
        /// Copied from the incoming request's TraceId. It keys every audit entry and the archived
        /// XML names, including the search response key that Search_Filter and Price read back.
        /// </summary>
        string traceid = string.Empty;

        public WHL()
        { }

        /// <summary>
        /// Runs an availability search and appends priced hotels to response.HotelStays. A live
        /// supplier call happens only when no archived response exists and no meal filter is set,
        /// or when a specific hotel is requested; otherwise Search_Filter re-parses the archive. A
        /// WhlCode that lists several city codes separated by commas is searched city by city in
        /// parallel. Failures are logged through Audit and swallowed, so the caller only sees fewer
        /// or no hotels.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // getCredentials must succeed first because every envelope header is built from
                // the fields it fills.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    int SupplierCount = 0, ParseCount = 0;
                    // && binds tighter than ||, so this reads: (no meal type AND nothing archived
                    // yet) OR a hotel reference is present. For example, the first search of a
                    // trace has no archive and goes live, while a later search with MealType "BB"
                    // and no HotelRef falls to the else branch and filters the archived copy.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) && !Audit.IsExist("WHL/Search/RS_" + traceid) || _searchRequest.Request.HotelRef != null)
                    {
                        string pRequest = string.Empty, SearchRS = string.Empty;
                        try
                        {
                            // A comma in WhlCode marks several supplier city codes, and each one
                            // gets its own availability request.
                            if (pSearchRequest.Request.HotelCity.WhlCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;

                                // Parallel results are gathered in this separate object so the
                                // caller's HotelStays list is touched only once, after all cities
                                // finish. Filter is the caller's own instance, so rating and meal
                                // filters accumulate straight into it.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;

                                // GetSearchRQ(CityCode) only reads shared fields, so request
                                // building and the HTTP calls run concurrently, and each city's
                                // reply goes into its own local string.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.WhlCode.Split(','), CityCode =>
                                {
                                    string tempReq = GetSearchRQ(CityCode);
                                    string CityRS = string.Empty;

                                    if (GetSupplierRS(tempReq, ref CityRS))
                                    {
                                        // The lock serialises the string appends and GetSearchRS,
                                        // which mutates response_multi, its Filter, both counters,
                                        // ConversionRate and _searchRequest.dsHotelData. Appends
                                        // happen in completion order, so the combined XML lists
                                        // cities in the order their replies arrived, not the order
                                        // they appear in WhlCode.
                                        lock (response_multi)
                                        {
                                            RequestXml += tempReq;
                                            ResponseXml += CityRS;
                                            GetSearchRS(CityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // Failed cities are archived under keys that carry the
                                        // city code, so they do not collide with the combined
                                        // search response key that Search_Filter and Price read.
                                        Audit.SaveXml("WHL/Search/RQ_" + CityCode + traceid, tempReq);
                                        Audit.SaveXml("WHL/Search/RS_" + CityCode + traceid, CityRS);
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WHL", false, tempReq, CityRS, 0, 0);
                                    }
                                });


                                // The combined archive is written only when at least one hotel
                                // parsed. With zero hotels, nothing is saved under the shared key
                                // and no success is logged.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // Wrapping the concatenated envelopes in one root element
                                    // makes them a single document; GetSupplierRS strips each
                                    // reply's XML declaration so that this concatenation can load.
                                    Audit.SaveXml("WHL/Search/RQ_" + traceid, "<HotelRequests>" + RequestXml + "</HotelRequests>");
                                    Audit.SaveXml("WHL/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>");
                                    // Appends to whatever the caller already had in
                                    // response.HotelStays, so that list must be non-null on entry;
                                    // entries already present are kept.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WHL", true, "<HotelRequests>" + RequestXml + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }

                            }
                            else
                            {
                                // The single-city path only builds and archives the request here;
                                // the supplier call happens in the condition below.
                                pRequest = GetSearchRQ();
                                Audit.SaveXml("WHL/Search/RQ_" + traceid, pRequest);
                            }

                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "WHL", true, "", "", 0, 0);
                        }
                        // The comma test is repeated so that multi-city searches, already handled
                        // above, skip this block. For a single city, the supplier call runs inside
                        // the condition and only a successful reply is parsed.
                        if (!pSearchRequest.Request.HotelCity.WhlCode.Contains(",") && GetSupplierRS(pRequest, ref SearchRS))
                        {
                            try
                            {
                                // The reply is wrapped in HotelResults so the archive has the same
                                // shape as the multi-city one. GetRoomRS looks for
                                // HotelResults/envelope/response and would find nothing without
                                // the wrapper.
                                Audit.SaveXml("WHL/Search/RS_" + traceid, "<HotelResults>" + SearchRS + "</HotelResults>");
                                GetSearchRS(SearchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WHL", true, pRequest, SearchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response:Exception-" + ex.Message, ex.ToString(), "WHL", false, pRequest, "", 0, 0);
                            }
                        }
                        else
                        {
                            // Only the single-city failure is logged here; each failed city in the
                            // multi-city path was already logged inside the parallel loop.
                            if (!pSearchRequest.Request.HotelCity.WhlCode.Contains(","))
                            {
                                Audit.SaveXml("WHL/Search/RS_" + traceid, SearchRS);
                                Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WHL", true, pRequest, SearchRS, 0, 0);
                            }

                        }
                    }
                    else
                        Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "WHL", false, "", "", 0, 0);

            }
            catch (Exception ex)
            {
                // Any exception not caught further in, such as a null reference in the request, is
                // logged and swallowed here; hotels already appended remain in response.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Re-parses the archived search response with the current _searchRequest, whose MealType
        /// makes GetSearchRS skip agreements with other board bases. It relies on Search having set
        /// traceid and _searchRequest first. The counts are discarded and no success entry is
        /// logged.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string SearchRS = string.Empty;

                try
                {
                    int SupplierCount = 0, ParseCount = 0;
                    // Reads the key written after a successful search. If the text is empty or not
                    // XML, LoadXml inside GetSearchRS throws and that method logs the error
                    // itself.
                    SearchRS = Audit.FetchHotelXml("WHL/Search/RS_" + traceid);
                    GetSearchRS(SearchRS, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    // Reached only when the fetch itself throws, because GetSearchRS catches its
                    // own exceptions; the serialised request records the meal filter and dates in
                    // effect.
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "WHL", false, Common.Serialize(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Returns the serialised room list for one hotel, a serialised error from GetRoomRS, or an
        /// empty string when credentials are missing or the supplier call fails. HotelId carries
        /// the hotel's supplier code in its second pipe segment and an optional meal filter in its
        /// third; GetRoomRS parses it. The archived search response is reused when present, so
        /// pricing normally needs no extra supplier call.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string pHotelResponse = string.Empty;

            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string pRequest = string.Empty;
                string pPriceRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // An archived search response short-circuits the supplier call. Only an empty
                    // fetch builds a fresh request, which GetSearchRQ scopes to hotel ids when
                    // EchoToken is PRICE or a hotel reference is set.
                    pPriceRS = Audit.FetchHotelXml("WHL/Search/RS_" + traceid);
                    if (pPriceRS == string.Empty)
                    {
                        pRequest = GetSearchRQ();
                        Audit.SaveXml("WHL/Rooms/RQ_" + traceid, pRequest);
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.SearchHRoom.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
                }

                // || short-circuits, so with an archived response GetSupplierRS is not called and
                // pRequest stays empty.
                if (pPriceRS != string.Empty || GetSupplierRS(pRequest, ref pPriceRS))
                {
                    try
                    {
                        // A non-empty pRequest means the text came fresh from the supplier. It
                        // gets the same HotelResults wrapper as the search archive and is saved
                        // under the search key, so later Price calls for this trace reuse it.
                        if (!string.IsNullOrEmpty(pRequest))
                        {
                            pPriceRS = "<HotelResults>" + pPriceRS + "</HotelResults>";
                            Audit.SaveXml("WHL/Search/RS_" + traceid, pPriceRS);
                        }
                        // GetRoomRS expects the HotelResults wrapper, which the archive from a
                        // successful search and the freshly wrapped reply above both carry.
                        pHotelResponse = GetRoomRS(pPriceRS, HotelId);
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.GTA.ToString(), pHotelResponse);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.SearchHRoom.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "WHL", false, pRequest, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.SearchHRoom.ToString(), "exception while supplier interation", string.Empty, "WHL", false, pRequest, pPriceRS, 0, 0);

            }
            else
                Audit.Add(traceid, EventType.SearchHRoom.ToString(), "Credentials Not Found", string.Empty, "WHL", false, "", "", 0, 0);

            return pHotelResponse;
        }

        /// <summary>
        /// Builds the availability envelope from _searchRequest and the credential fields. CityCode
        /// is used only when WhlCode lists several codes; for a single code it is ignored. Dates go
        /// out as yyyy-MM-dd, and one room element is written per requested room.
        /// </summary>
        private string GetSearchRQ(string CityCode = "")
        {
            var sbSearch = new StringBuilder();
            sbSearch.Append("<envelope>");
            sbSearch.Append("<header>");
            sbSearch.Append("<actor>" + _ClientId + "</actor>");
            sbSearch.Append("<user>" + _userName + "</user>");
            sbSearch.Append("<password>" + _password + "</password>");
            sbSearch.Append("<version>1.6.2</version>");
            sbSearch.Append("</header>");
            sbSearch.Append("<query type='availability' product='hotel'>");
            sbSearch.Append("<nationality>" + _searchRequest.GeneralInfo.ClientNationality + "</nationality>");
            sbSearch.Append("<filters><filter>AVAILONLY</filter></filters>");

            sbSearch.Append("<checkin date='" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "'/>");
            sbSearch.Append("<checkout date='" + _searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd") + "'/>");

            // && binds tighter than ||, so a PRICE echo token alone selects a hotel-level search;
            // otherwise a hotel reference with a non-empty HotelId does.
            if (_searchRequest.EchoToken.ToUpper() == "PRICE" || _searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId))
            {
                // WhlHC is a comma list of supplier hotel ids whose blank entries are skipped; for
                // example, "11,,22," writes hotel elements for 11 and 22 only. Without WhlHC, the
                // second pipe segment of HotelRef.HotelId is sent, so that id needs at least two
                // segments.
                if (!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.WhlHC))
                {
                    for (int i = 0; i < _searchRequest.Request.HotelCity.WhlHC.Split(',').Length; i++)
                    {
                        if (!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.WhlHC.Split(',')[i]))
                            sbSearch.Append("<hotel id='" + _searchRequest.Request.HotelCity.WhlHC.Split(',')[i] + "'/>");
                    }
                }
                else
                    sbSearch.Append("<hotel id='" + _searchRequest.Request.HotelRef.HotelId.Split('|')[1] + "'/>");
            }
            else
                sbSearch.Append("<city code='" + (_searchRequest.Request.HotelCity.WhlCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.WhlCode) + "'/>");

            sbSearch.Append("<details>");
            // Each requested room becomes one room element. The guest count with PaxCode "10"
            // supplies the occupancy, and the one with PaxCode "8", when present, switches on
            // extrabed and carries the ages.
            foreach (var item in _searchRequest.Request.Rooms)
            {
                var _child = item.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                var _occupancyAdult = item.GuestCounts.Where(x => x.PaxCode == "10").FirstOrDefault();

                // Comma-separated ages become hyphen-separated, so "4,9" is sent as age='4-9'.
                // Rooms without a PaxCode "8" entry omit both extrabed and age.
                sbSearch.Append("<room occupancy='" + _occupancyAdult.Count + "' required ='1' " + (_child != null ? "extrabed='true' age='" + _child.Age.Replace(",", "-") + "'" : "") + "/>");
            }
            sbSearch.Append("</details>");
            sbSearch.Append("</query>");
            sbSearch.Append("</envelope>");

            return sbSearch.ToString();
        }

        /// <summary>
        /// Parses one supplier availability document and appends one HotelStay per hotel that has
        /// at least one priced agreement passing the meal filter. Each stay carries the cheapest
        /// such agreement's total, board basis and cancellation policy. SupplierCount grows by
        /// every hotel element seen and ParseCount by every hotel added. Exceptions are logged and
        /// swallowed, so stays added before a failure remain in response.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(searchRS);

                // Only tests that a response element exists somewhere; hotels are collected from
                // the whole document below.
                XmlNode root = xmldoc.SelectSingleNode("//envelope/response");
                if (root != null)
                {
                    decimal minRate = 0;
                    string TempMealType = string.Empty;
                    string PriceRsMinMealType = string.Empty;
                    string PriceRSTotal = string.Empty;
                    // Entity Initilization
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                    // Static hotel data is loaded once per request for the whole country and kept
                    // on _searchRequest, so later cities and filter passes reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData staticData = new HotelStaticData();
                        staticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = staticData.GetHotelDetail();
                    }

                    
                    // GetElementsByTagName searches the whole document, so for an archived
                    // multi-city document hotels from every wrapped envelope are parsed, not only
                    // those under the first response element.
                    XmlNodeList hotelnode = xmldoc.GetElementsByTagName("hotel");
                    SupplierCount = SupplierCount + hotelnode.Count;

                    foreach (XmlNode node in hotelnode)
                    {
                        HotelStay hotelStay = new HotelStay();
                        hotelStay.SourceId = (int)HotelSource.GTA;
                        hotelStay.BasicPropertyInfo = new BasicPropertyInfoType();
                        // The supplier code is assigned before GetCommonHotelInfo runs and gets
                        // the meal suffix only afterwards.
                        hotelStay.BasicPropertyInfo.HotelCode = node.Attributes["code"].InnerText;
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "WHL", ref response, ref hotelStay);

                        // With a meal filter the code gains a pipe suffix, so code "1234" with
                        // MealType "BB" gives "1234|BB"; without a filter it stays "1234".
                        hotelStay.BasicPropertyInfo.HotelCode = hotelStay.BasicPropertyInfo.HotelCode + (!string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "");

                        // root is reused to hold attribute nodes. The supplier's name and star
                        // rating are used only when the static data left those fields empty.
                        root = node.Attributes["name"];
                        if (root != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName)) hotelStay.BasicPropertyInfo.HotelName = root.InnerText;

                        root = node.Attributes["stars"];
                        if (root != null && string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.StarRating))
                        {
                            hotelStay.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(root.InnerText);

                            // Builds a comma list of ratings: empty, then "4", then "4,5". The
                            // Contains test is a substring match on the whole list.
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(hotelStay.BasicPropertyInfo.StarRating)) response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + hotelStay.BasicPropertyInfo.StarRating;
                        }

                        // Per-hotel accumulators are reset so one hotel's cheapest agreement never
                        // leaks into the next.
                        minRate = 0;
                        TempMealType = string.Empty;
                        PriceRsMinMealType = string.Empty;
                        PriceRSTotal = string.Empty;
                        // Stays at 0001-01-01 unless a cheapest agreement sets it below.
                        DateTime WhlDeadLine = new DateTime();

                        XmlNodeList roomsnode = node.SelectNodes("agreement");
                        foreach (XmlNode n in roomsnode)
                        {
                            TempMealType = string.Empty;
                            // The meal_basis code maps to a description through getMealType, then
                            // to the engine's board basis through MapHotelBoardBasis.
                            TempMealType = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(n.Attributes["meal_basis"].InnerText));
                            // With a meal filter, agreements whose mapped board basis is not in
                            // the upper-cased list are skipped; MealType "bb,ro" keeps only mapped
                            // values equal to "BB" or "RO". Without a filter, every agreement is
                            // kept.
                            if (!(string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(TempMealType)))
                                continue;
                            // The response-level meal filter collects only master board bases,
                            // while the hotel's own Meals list takes every mapped value; both are
                            // comma lists de-duplicated by substring match.
                            if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(TempMealType)) && MapHotelBoardBasis.IsMasterBoardBasis(TempMealType)) response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + TempMealType;
                            if (hotelStay.BasicPropertyInfo.Meals == null || !hotelStay.BasicPropertyInfo.Meals.Contains(TempMealType)) hotelStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Meals) ? "," : "") + TempMealType;


                            // Agreements without a total attribute still feed the meal lists but
                            // never set the price.
                            if (n.Attributes["total"] != null)
                            {
                                PriceRSTotal = n.Attributes["total"].InnerText;
                                // minRate 0 means nothing has been picked yet, so the first priced
                                // agreement is taken and any later cheaper one replaces it; a tie
                                // keeps the earlier one.
                                if (minRate == 0 || minRate > Convert.ToDecimal(PriceRSTotal))
                                {
                                    if (n.Attributes["total"].InnerText.Contains("Non Refundable"))
                                        WhlDeadLine = DateTime.Now;
                                    else WhlDeadLine = Convert.ToDateTime(n.Attributes["deadline"].InnerText);

                                    // The board basis and deadline are kept from the same
                                    // agreement that supplies the cheapest rate.
                                    PriceRsMinMealType = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(n.Attributes["meal_basis"].InnerText));
                                    // Rounded to two decimals in supplier currency before
                                    // conversion, so 149.996 becomes 150.00.
                                    minRate = Math.Round(Convert.ToDecimal(PriceRSTotal), 2);
                                }
                            }

                        }
                        // A hotel with no qualifying priced agreement, or only zero totals, is not
                        // added and does not count toward ParseCount.
                        if (minRate > 0)
                        {
                            // The cancellation text comes from the cheapest agreement's deadline
                            // and the agent's prepayment margin in days.
                            hotelStay.BasicPropertyInfo.CnxPolicy = HotelBookingEngine.CancelPolicy.getCnxPolicy(WhlDeadLine, _searchRequest.Agent.PrePaymentDeadline);
                            // Converts the supplier amount: 150.00 with ConversionRate 1.1 gives
                            // 165.00.
                            hotelStay.TotalAmount = Math.Round(minRate * ConversionRate, 2);

                            // BedType holds the cheapest agreement's board basis here, appended
                            // only if it is not already listed.
                            if (hotelStay.BasicPropertyInfo.BedType == null || !hotelStay.BasicPropertyInfo.BedType.Contains(PriceRsMinMealType)) hotelStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.BedType) ? "," : "") + PriceRsMinMealType;


                            ParseCount = ParseCount + 1;
                            response.HotelStays.Add(hotelStay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Builds the serialised HotelRoomRS for the hotel whose supplier code equals the second
        /// pipe segment of hotelId, with one RoomsType per agreement. The first segment is the
        /// GTHotelId used for static data, and an optional third segment is a meal filter. Each
        /// room type code records the city, agreement, search number and room types for
        /// GetBookingRQ, plus an encoded price, currency and cancellation date. If no hotel
        /// matches, an empty string is returned; exceptions return a serialised error.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string pHotelResponse = string.Empty;
            try
            {
                string[] hotelid = hotelId.Split('|');
                string meal = string.Empty;
                // The third segment is optional: "A|B" has no meal filter, while "A|B|BB" filters
                // on BB.
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }

                RoomStayCandidatesType[] RoomRequested = _searchRequest.Request.Rooms;
                string TempMealType = string.Empty;
                HotelRoomRS hotelRoomRS = new HotelRoomRS();
                List<RoomsType> AllRTypes = new List<RoomsType>();
                BasicAmenity Category = new BasicAmenity();
                string TempOtherFacilities = string.Empty;

                XmlDocument roomDoc = new XmlDocument();
                roomDoc.LoadXml(pPriceRS);
                hotelRoomRS.EchoToken = _searchRequest.EchoToken;
                hotelRoomRS.TransactionIdentifier = traceid;
                hotelRoomRS.TimeStamp = DateTime.Now;
                hotelRoomRS.SourceId = (int)HotelSource.GTA;

                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                // The path matches only when the HotelResults wrapper is the root, as in the
                // archived and Price-wrapped responses; it merely confirms that a response exists.
                XmlNode root = roomDoc.SelectSingleNode("HotelResults/envelope/response");


                if (root != null)
                {
                    // "//hotel" is absolute, so every hotel in every wrapped envelope is checked,
                    // not only those under root.
                    XmlNodeList HotelNodes = root.SelectNodes("//hotel");

                    foreach (XmlNode HotelNode in HotelNodes)
                    {
                        TempMealType = string.Empty;

                        // If several envelopes list the same hotel code, each match rebuilds the
                        // room list, and the result serialised for the last match is returned.
                        if (HotelNode.Attributes["code"].InnerText == hotelid[1])
                        {
                            hotelRoomRS.HotelCode = HotelNode.Attributes["code"].InnerText;

                            HotelStaticData staticData = new HotelStaticData();
                            staticData.GTHotelId = hotelid[0];
                            // Replaces the country-wide data stored by GetSearchRS with this one
                            // hotel's detail on the shared request.
                            _searchRequest.dsHotelData = staticData.GetHotelDetailByGTHotelId();

                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref hotelRoomRS, _searchRequest.dsHotelData, ref Category, ref TempOtherFacilities);

                            root = HotelNode.Attributes["name"];
                            if (root != null && string.IsNullOrEmpty(hotelRoomRS.HotelName)) hotelRoomRS.HotelName = root.InnerText;


                            root = HotelNode.Attributes["stars"];
                            if (root != null && string.IsNullOrEmpty(hotelRoomRS.StarRating)) hotelRoomRS.StarRating = HotelProperty.GetStarRating(root.InnerText);

                            // City identifiers come from the request, not from the supplier reply.
                            hotelRoomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            hotelRoomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                            HotelProperty.GetCityInfo(ref hotelRoomRS, _searchRequest.Request.HotelCity);


                            AllRTypes = new List<RoomsType>();
                            List<string> Roomalltype = new List<string>();
                            List<string> RoomBasics = new List<string>();
                            RoomsType roomtype = new RoomsType();
                            // One RoomsType per agreement; the lists are recreated for each
                            // agreement so earlier agreements' rooms do not carry over.
                            foreach (XmlNode roomData in HotelNode.SelectNodes("agreement"))
                            {
                                List<string> MealType = new List<string>();
                                TempMealType = string.Empty;
                                Roomalltype = new List<string>();
                                RoomBasics = new List<string>();
                                roomtype = new RoomsType();
                                string AddDetail = string.Empty;
                                // Remarks whose code contains "promo" in any case are appended to
                                // Offer as "code|text,", for example "promo1|Early booking,". All
                                // other remarks append their text plus "<br/>" to
                                // AdditionalDetails.
                                foreach (XmlNode remark in roomData.SelectNodes("remarks/remark"))
                                {
                                    if (remark.Attributes["code"] != null && remark.Attributes["code"].InnerText.ToLower().Contains("promo"))
                                        roomtype.Offer += (remark.Attributes["code"] != null ? remark.Attributes["code"].InnerText + "|" + remark.Attributes["text"].InnerText : remark.Attributes["text"].InnerText) + ",";
                                    else
                                        roomtype.AdditionalDetails += remark.Attributes["text"].InnerText + "<br/>";

                                }
                                foreach (XmlNode rooms in roomData.SelectNodes("room"))
                                {
                                    // Each required room adds one caret-separated segment
                                    // "city|agreement id|search number|room
                                    // type[-occupancyChild]", for example "ABC|77|9001|dbl-1".
                                    // GetBookingRQ reads these fields by position and treats a
                                    // hyphen suffix as an extra bed.
                                    if (rooms.Attributes["required"].InnerText == "1")
                                    {
                                        roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + _searchRequest.Request.HotelCity.WhlCode + "|" + roomData.Attributes["id"].InnerText + "|" + roomDoc.SelectSingleNode("HotelResults/envelope/response/search/@number").InnerText + "|" + rooms.Attributes["type"].InnerText + (rooms.Attributes["occupancyChild"] != null ? "-" + rooms.Attributes["occupancyChild"].InnerText : "");
                                        Roomalltype.Add(getRoomType(rooms.Attributes["type"].InnerText) + "-" + roomData.Attributes["room_type"].InnerText);
                                    }
                                    else if (rooms.Attributes["required"].InnerText != "1")
                                    {
                                        // A required count above 1 repeats the segment and
                                        // description that many times: required "2" on "twn" adds
                                        // two identical segments, while "0" adds none.
                                        int times = Convert.ToInt32(rooms.Attributes["required"].InnerText);
                                        for (int i = 1; i <= times; i++)
                                        {
                                            Roomalltype.Add(getRoomType(rooms.Attributes["type"].InnerText) + "-" + roomData.Attributes["room_type"].InnerText);
                                            roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + _searchRequest.Request.HotelCity.WhlCode + "|" + roomData.Attributes["id"].InnerText + "|" + roomDoc.SelectSingleNode("HotelResults/envelope/response/search/@number").InnerText + "|" + rooms.Attributes["type"].InnerText + (rooms.Attributes["occupancyChild"] != null ? "-" + rooms.Attributes["occupancyChild"].InnerText : "");
                                        }
                                    }

                                }
                                // The per-room descriptions are merged by GetHotelRoomInfo, and
                                // the merged text is reused as the description.
                                roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(Roomalltype);
                                roomtype.RoomDescription = roomtype.RoomType;

                                // One identical board-basis entry is added per requested room,
                                // whatever the agreement's own room count, so the meal check
                                // further down compares against the request's room total.
                                for (int count = 0; count < _searchRequest.Request.Rooms.Length; count++)
                                {
                                    RoomBasics.Add(RoomMealType(roomData.Attributes["room_basis"].Value) + "-" + getMealType(roomData.Attributes["meal_basis"].Value));
                                    MealType.Add(MapHotelBoardBasis.GetMappedBoardBasis(getMealType(roomData.Attributes["meal_basis"].InnerText)));
                                }
                                // Every entry built above ends with this same meal text, so the
                                // test passes whenever it is reached, and FilterMealType gets the
                                // mapped form of the upper-cased description.
                                if (RoomBasics.All(x => x.Contains(getMealType(roomData.Attributes["meal_basis"].Value))))
                                    roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(roomData.Attributes["meal_basis"].Value).ToUpper());

                                roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(RoomBasics);
                                // Kept in supplier currency for now, because EncryptInfo further
                                // down encodes the unconverted total; conversion happens
                                // afterwards.
                                roomtype.TotalPrice = Math.Round(Convert.ToDecimal(roomData.Attributes["total"].InnerText), 2);
                                roomtype.RoomAmenities = Category;
                                roomtype.OtherFacilities = TempOtherFacilities;

                                List<CommonCancelPolicy> CancelDetails = new List<CommonCancelPolicy>();
                                HotelBookingEngine.CancelPenaltiesType CancelPolicies = new HotelBookingEngine.CancelPenaltiesType();

                                // Selecting the attribute as a node list tells whether the
                                // agreement carries a deadline.
                                XmlNodeList deadlineNodes = roomData.SelectNodes("@deadline");

                                string strDeadLine = roomData.Attributes["deadline"].InnerText;
                                int roomnum = 0;

                                // When only dedline is returned from supplier start
                                if (deadlineNodes != null && deadlineNodes.Count > 0)
                                {
                                    // With a deadline, the full stay price is charged from
                                    // (deadline minus PrePaymentDeadline days) until (check-in
                                    // minus PrePaymentDeadline days). For example, a deadline on
                                    // the 10th, check-in on the 15th and a margin of 2 give a
                                    // window from the 8th to the 13th.
                                    CommonCancelPolicy cancelDetail = new CommonCancelPolicy();
                                    List<HotelBookingEngine.CancelPenaltyType> CancelPenalties = new List<HotelBookingEngine.CancelPenaltyType>();
                                    HotelBookingEngine.CancelPenaltyType PenaltyDetails = new HotelBookingEngine.CancelPenaltyType();

                                    PenaltyDetails.AmountPercent = new HotelBookingEngine.AmountPercentType();
                                    PenaltyDetails.AmountPercent.BasisType = HotelBookingEngine.AmountPercentTypeBasisType.FullStay;
                                    // The penalty amount keeps two decimals, while the detail
                                    // amount on the next line is rounded to whole units, for
                                    // example 165.40 against 165.
                                    PenaltyDetails.AmountPercent.Amount = Math.Round(roomtype.TotalPrice * ConversionRate, 2);

                                    cancelDetail.Amount = Math.Round(roomtype.TotalPrice * ConversionRate);
                                    cancelDetail.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                    cancelDetail.Start = Convert.ToDateTime(roomData.Attributes["deadline"].InnerText).AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                    // Room is always "0", giving one combined entry per agreement.
                                    cancelDetail.Room = roomnum.ToString();
                                    CancelDetails.Add(cancelDetail);
                                    int Nights = _searchRequest.Request.StayDateRange.End.Subtract(_searchRequest.Request.StayDateRange.Start).Days;
                                    PenaltyDetails.AmountPercent.NmbrOfNights = Nights;
                                    // getCancelPolicyDeadLine fills CancelPenalties from the
                                    // deadline and the agent settings; the nights count is set on
                                    // the penalty first.
                                    CancelPolicy.getCancelPolicyDeadLine(ref PenaltyDetails, _searchRequest.Agent, Convert.ToDateTime(strDeadLine), _searchRequest.Request.StayDateRange.Start, traceid, "WHL", ref CancelPenalties);


                                    CancelPolicies.CancelPenalties = CancelPenalties.ToArray();
                                }
                                else
                                {
                                    // Without a deadline, the agreement is charged in full from
                                    // now until check-in, so it ends up non-refundable below
                                    // unless its total is zero. A default policy ending at
                                    // check-out is set.
                                    CommonCancelPolicy cancelDetail = new CommonCancelPolicy();
                                    cancelDetail.Amount = Math.Round(Convert.ToDecimal(roomData.Attributes["total"].InnerText) * ConversionRate, 2);
                                    cancelDetail.End = _searchRequest.Request.StayDateRange.Start;
                                    cancelDetail.Start = DateTime.Now;
                                    cancelDetail.Room = roomnum.ToString();
                                    CancelDetails.Add(cancelDetail);
                                    CancelPolicy.getDefaultCancelPolicy(ref CancelPolicies, _searchRequest.Request.StayDateRange.End);
                                }


                                roomtype.CancelPolicies = CancelPolicies;

                                #region CancellationPolicy
                                // Selects entries whose window has already started today and that
                                // carry a charge; any such entry makes the agreement
                                // non-refundable below.
                                List<CommonCancelPolicy> AllCancelDetails = CancelDetails.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();

                                List<HotelBookingEngine.CancelPenaltyType> AllCancelPenalties = new List<HotelBookingEngine.CancelPenaltyType>();


                                // Each detail becomes a "start_end" key of date strings, written
                                // with ToString and parsed back with Convert.ToDateTime, both
                                // under the current culture.
                                List<string> DateList = new List<string>();
                                for (int i = 0; i < CancelDetails.Count(); i++)
                                {
                                    string str = CancelDetails[i].Start.Date.ToString() + "_" + CancelDetails[i].End.Date.ToString();
                                    DateList.Add(str);
                                }

                                // When nothing is charged yet, a zero-amount window from today to
                                // the earliest start is added; with today the 1st and a start on
                                // the 8th, the free window runs from the 1st to the 8th.
                                if (AllCancelDetails.Count == 0)
                                {
                                    List<DateTime> Start = CancelDetails.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                                    if (Start[0].Date > DateTime.Now.Date)
                                    {
                                        HotelBookingEngine.CancelPenaltyType penalty = new HotelBookingEngine.CancelPenaltyType();
                                        HotelBookingEngine.AmountPercentType amountPercent = new HotelBookingEngine.AmountPercentType();
                                        amountPercent.Amount = 0;
                                        amountPercent.BasisType = HotelBookingEngine.AmountPercentTypeBasisType.FullStay;
                                        penalty.AmountPercent = amountPercent;
                                        penalty.Start = DateTime.Now.Date;
                                        penalty.End = Start[0].Date;
                                        AllCancelPenalties.Add(penalty);
                                    }
                                }


                                // For each distinct window, the amounts of all details covering it
                                // are summed; with the single detail built above, the sum is that
                                // detail's amount.
                                DateList = DateList.Distinct().ToList();
                                for (int i = 0; i < DateList.Count(); i++)
                                {
                                    List<CommonCancelPolicy> SameCntl = CancelDetails.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();
                                    HotelBookingEngine.CancelPenaltyType penalty = new HotelBookingEngine.CancelPenaltyType();
                                    HotelBookingEngine.AmountPercentType amountPercent = new HotelBookingEngine.AmountPercentType();
                                    amountPercent.Amount = SameCntl.Sum(o => o.Amount);
                                    amountPercent.BasisType = HotelBookingEngine.AmountPercentTypeBasisType.FullStay;
                                    penalty.AmountPercent = amountPercent;
                                    penalty.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                                    penalty.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                                    AllCancelPenalties.Add(penalty);
                                }


                                AllCancelPenalties = AllCancelPenalties.OrderBy(o => o.Start).Distinct().ToList();

                                string cancelrule = string.Empty;

                                for (int i = 0; i < AllCancelPenalties.Count(); i++)
                                {
                                    // When a charge already applies and there is exactly one
                                    // penalty, it is replaced by one running from today to the end
                                    // of the first window, keeping its amount.
                                    if (AllCancelDetails.Count > 0 && AllCancelPenalties.Count() == 1)
                                    {
                                        HotelBookingEngine.CancelPenaltyType penalty = new HotelBookingEngine.CancelPenaltyType();
                                        HotelBookingEngine.AmountPercentType amountPercent = new HotelBookingEngine.AmountPercentType();
                                        amountPercent.Amount = AllCancelPenalties[0].AmountPercent.Amount;
                                        amountPercent.BasisType = HotelBookingEngine.AmountPercentTypeBasisType.FullStay;
                                        penalty.AmountPercent = amountPercent;
                                        penalty.Start = DateTime.Now.Date;
                                        penalty.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                                        AllCancelPenalties.Clear();
                                        AllCancelPenalties.Add(penalty);
                                    }

                                    // cancelrule collects a readable "dd/MM/yyyy - dd/MM/yyyy -
                                    // amount" line per penalty.
                                    cancelrule = cancelrule + " " + AllCancelPenalties[i].Start.Date.ToString("dd/MM/yyyy") + " - " + AllCancelPenalties[i].End.Date.ToString("dd/MM/yyyy") + " - " + AllCancelPenalties[i].AmountPercent.Amount.ToString() + " ";
                                }
                                // Non-refundable agreements get today as their cancellation date.
                                // Otherwise the date is the earliest window start plus
                                // PrePaymentDeadline days, which restores the supplier deadline: a
                                // start on the 8th with a margin of 2 gives the 10th, while the
                                // text shows "Free CXL until" the 8th.
                                DateTime CancellationDate = new DateTime();
                                if (AllCancelDetails.Count() > 0)
                                {
                                    roomtype.CnxPolicy = "Non Refundable";
                                    CancellationDate = DateTime.Now.Date;
                                }
                                else
                                {
                                    List<DateTime> Start = CancelDetails.Select(o => o.Start).Distinct().ToList();
                                    CancellationDate = Start[0];
                                    CancellationDate = CancellationDate.AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                                    roomtype.CnxPolicy = "Free CXL until " + Start[0].ToString("dd/MM/yyyy");
                                }

                                // The unconverted total, the currency attribute and the
                                // cancellation date as yyyy-MM-dd are joined as
                                // "total|currency|date", encoded, and prefixed with a pipe.
                                string encode = "|" + EncryptInfo(Convert.ToString(roomtype.TotalPrice), roomData.Attributes["currency"].InnerText, CancellationDate);

                                // Appends "|hotel code|source id|encoded" to the last segment.
                                // GetBookingRQ takes the third-from-last field of the last caret
                                // segment as the hotel code, so these three trailing fields must
                                // stay in this order.
                                roomtype.RoomTypeCode = roomtype.RoomTypeCode + "|" + hotelRoomRS.HotelCode.Split('|')[1] + "|" + hotelRoomRS.SourceId + encode;
                                // Converted only after encoding, so the encoded value stays in
                                // supplier currency while the displayed price is in the requested
                                // currency.
                                roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);

                                HotelBookingEngine.CancelPenaltiesType newPolicy = new HotelBookingEngine.CancelPenaltiesType();
                                if (AllCancelPenalties != null && AllCancelPenalties.Count > 0)
                                {
                                    // Zero-amount penalties, such as the free window added
                                    // earlier, are dropped; the free period shows only through
                                    // CnxPolicy.
                                    AllCancelPenalties = AllCancelPenalties.Where(o => o.AmountPercent.Amount!=0).ToList();
                                    newPolicy.CancelPenalties = AllCancelPenalties.ToArray();
                                }
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref newPolicy, _searchRequest.Request.StayDateRange.End);

                                // A policy that already holds penalties keeps its object but
                                // receives the merged penalties; otherwise the merged policy
                                // replaces it.
                                if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                    roomtype.CancelPolicies.CancelPenalties = newPolicy.CancelPenalties.ToArray();
                                else
                                    roomtype.CancelPolicies = newPolicy;
                                #endregion

                                // With a meal filter, an agreement is kept only if every per-room
                                // meal entry matches. Because those entries are identical, each
                                // agreement is either kept whole or dropped.
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    var rooms = MealType.Where(o => meal.ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.ToUpper()))).ToList();

                                    if (RoomRequested.Count() == rooms.Count()) AllRTypes.Add(roomtype);
                                }
                                else
                                {
                                    AllRTypes.Add(roomtype);
                                }

                            }

                            // Only this hotel's room types are set. Serialisation happens inside
                            // the match, so hotels that do not match never change the result.
                            hotelRoomRS.RoomTypes = AllRTypes.ToArray();

                            pHotelResponse = Common.Serialize(hotelRoomRS);


                        }
                    }
                }
                else
                    pHotelResponse = Audit.SerializeError("No Record Found", traceid);
            }

            catch (Exception ex)
            {
                // Any parsing exception becomes the serialised error text, which Price then
                // returns to its caller.
                pHotelResponse = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.SearchHRoom.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
            }

            return pHotelResponse;

        }

        /// <summary>
        /// Posts a booking and returns the serialised HotelBookRS, or an empty string when
        /// credentials, request building or the supplier call fail. The supplier is contacted only
        /// when the IsBookingLive setting is "1"; otherwise the attempt is logged as a failed
        /// interaction. Once credentials are found, the reply text is archived whatever the
        /// outcome.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {

            string STATUS = string.Empty;
            string xmlString = string.Empty;
            traceid = BookRequest.TraceId;
            bool status = false;

            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string pRequest = string.Empty;

                try
                {
                    pRequest = GetBookingRQ(BookRequest);
                    Audit.SaveXml("WHL/Booking/RQ_" + traceid, pRequest);

                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "WHL", false);

                }

                // The conditions are checked in order: an empty request or a non-live setting
                // never reaches GetSupplierRS, which leaves xmlString empty.
                if (pRequest != string.Empty && ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(pRequest, ref xmlString))
                {
                    try
                    {
                        STATUS = GetBookingRS(xmlString, BookRequest, ref status);
                        Audit.Add(traceid, EventType.Book.ToString(), "successfull supplier interation", string.Empty, "WHL", true, pRequest, xmlString, 0, 0);

                        // Stores status as "True" or "False", together with the request, the reply
                        // and the serialised booking request, for this file booking id.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "WHL", BookRequest.Agent.UserName, status.ToString(), pRequest, xmlString, Common.Serialize(BookRequest), STATUS, "WHL");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Book.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "WHL", false, pRequest, "", 0, 0);
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + pRequest, "WHL", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.Book.ToString(), "exception while supplier booking interation", string.Empty, "WHL", false, pRequest, xmlString, 0, 0);
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + pRequest + " Response:-" + xmlString, "WHL", false);

                }

                // Saved even when empty, so each booking attempt with credentials has a response
                // entry for its trace.
                Audit.SaveXml("WHL/Booking/RS_" + traceid, xmlString);

                // Runs after the response is saved, so the copied logs include it.
                if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1")
                    Audit.CopyLogsByTraceId(traceid, BookRequest.FileBookingId, "WHL");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", string.Empty, "WHL", false);


            return STATUS;
        }

        /// <summary>
        /// Builds the book envelope from the caret-separated RoomTypeCode produced by GetRoomRS.
        /// The first segment supplies the search number, city and agreement, the last segment
        /// supplies the hotel code, and each segment's fourth field gives a room type. Each booked
        /// room is then matched to one of those types by guest count.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            var lstTypeOfRooms = new List<TypeOfRooms>();
            string[] roomCodes = BookRequest.Accommodation.RoomTypeCode.Split('^');
            var sb = new StringBuilder();
            sb.Append("<?xml version='1.0' encoding='UTF-8'?>");
            sb.Append("<envelope>");
            sb.Append("<header>");
            sb.Append("<actor>" + _ClientId + "</actor>");
            sb.Append("<user>" + _userName + "</user>");
            sb.Append("<password>" + _password + "</password>");
            sb.Append("<version>1.6.2</version>");
            // The timestamp is local time in yyyyMMddHHmmss form.
            sb.Append("<timestamp>" + DateTime.Now.ToString("yyyyMMddHHmmss") + "</timestamp>");
            sb.Append("<distributor>5</distributor>");
            sb.Append("</header>");
            sb.Append("<query type='book' product='hotel'>");
            // Field 2 of the first segment is the search number from the availability reply; field
            // 0 is the city code.
            sb.Append("<search number='" + roomCodes[0].Split('|')[2] + "'/>");
            sb.Append("<synchronous value='false'/>");
            sb.Append("<nationality>" + BookRequest.GeneralInfo.ClientNationality + "</nationality>");
            sb.Append("<checkin date='" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "'/>");
            sb.Append("<checkout date='" + BookRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "'/>");
            sb.Append("<city code='" + roomCodes[0].Split('|')[0] + "'/>");
            sb.Append("<availonly value='true'/>");
            // For a last segment ending "…|dbl|H1|S|X", the third-from-last field, H1, is the
            // hotel code; the agreement id is field 1 of the first segment.
            sb.Append("<hotel code='" + roomCodes[roomCodes.Length - 1].Split('|')[roomCodes[roomCodes.Length - 1].Split('|').Length - 3] + "' agreement='" + roomCodes[0].Split('|')[1] + "'/>");
            // Random.Next excludes its upper bound, so the code is BOOK followed by a number from
            // 90000 to 99999.
            sb.Append("<reference code='BOOK" + new Random().Next(90000, 100000).ToString() + "'/>");
            sb.Append("<details>");


            foreach (string Type in roomCodes)
            {
                var RoomObj = new TypeOfRooms();
                // A hyphen in the type field marks a child suffix: "dbl-1" is an extra-bed type
                // and "dbl" is not. The pax count comes from getRoomPax on the part before the
                // hyphen, so "dbl-1" gives 2.
                if (Type.Split('|')[3].Split('-').Length > 1)
                    RoomObj.Extrabed = true;
                else
                    RoomObj.Extrabed = false;

                RoomObj.NumOfPax = int.Parse(getRoomPax(Type.Split('|')[3].Split('-')[0]));
                RoomObj.RoomType = Type.Split('|')[3];
                lstTypeOfRooms.Add(RoomObj);
            }

            // Rooms with children first look for a type whose pax equals the adult count and has
            // an extra bed, so 2 adults plus 1 child pick "dbl-1"; failing that, they take a type
            // sized for all guests, such as "trp". Rooms without children need pax equal to the
            // guest total and no extra bed. The first match wins, so rooms with equal counts share
            // the same type.
            for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++) // Rooms Count
            {
                string roomtype = string.Empty;
                bool extraBed = false;
                if (BookRequest.Rooms[i].TotalChild > 0)
                {

                    var rooms = lstTypeOfRooms.Where(o => o.NumOfPax == BookRequest.Rooms[i].TotalAdult && o.Extrabed == true).ToList();
                    extraBed = true;
                    if (rooms.Count == 0)
                    {
                        rooms = lstTypeOfRooms.Where(o => o.NumOfPax == BookRequest.Rooms[i].TotalAdult + BookRequest.Rooms[i].TotalChild).ToList();
                        extraBed = false;
                    }
                    roomtype = rooms[0].RoomType.Split('-')[0];
                }
                else
                {
                    var rooms = lstTypeOfRooms.Where(o => o.NumOfPax == BookRequest.Rooms[i].TotalAdult + BookRequest.Rooms[i].TotalChild && o.Extrabed == false).ToList();
                    roomtype = rooms[0].RoomType.Split('-')[0];
                    extraBed = false;
                }

                // extraBed prints as "True" or "False".
                sb.Append("<room type='" + roomtype + "' extrabed='" + extraBed.ToString() + "'>");


                // The first adult in each room is flagged as leader. Titles and names are escaped
                // with SecurityElement.Escape before going into attributes.
                for (int p = 0; p <= BookRequest.Rooms[i].Adults.Length - 1; p++) // Adult Count
                {
                    if (p == 0)
                        sb.Append("<pax leader='true' title='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].Title) + "' name='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].FirstName) + "' surname='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].LastName) + "'/>");
                    else
                        sb.Append("<pax title='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].Title) + "' name='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].FirstName) + "' surname='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[p].LastName) + "'/>");
                }
                // Children are added only when TotalChild is positive and the Childs array exists;
                // their ages are written without escaping.
                if (BookRequest.Rooms[i].Childs != null && BookRequest.Rooms[i].TotalChild > 0 && BookRequest.Rooms[i].TotalChild != 0)
                {
                    // Child Count
                    for (int j = 0; j < BookRequest.Rooms[i].Childs.Length; j++)
                    {
                        sb.Append("<pax title='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].Title) + "' name='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].FirstName) + "' surname='" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].LastName) + "' age='" + BookRequest.Rooms[i].Childs[j].Age + "'/>");
                    }

                }
                sb.Append("</room>");
            }
            sb.Append("</details>");

            // Every pipe field of OfferId except the last becomes a remark code, so "P1|P2|" gives
            // P1 and P2; a value without a pipe yields an empty remarks element.
            if (BookRequest.Accommodation.OfferId != null)
            {
                sb.Append("<remarks>");
                for (int i = 0; i < BookRequest.Accommodation.OfferId.Split('|').Length - 1; i++)
                {
                    sb.Append("<remark code='" + BookRequest.Accommodation.OfferId.Split('|')[i] + "'/>");
                }
                sb.Append("</remarks>");
            }
            sb.Append("</query>");
            sb.Append("</envelope>");

            return sb.ToString();
        }


        /// <summary>
        /// Maps the booking reply to a serialised HotelBookRS. It is "Success" with the supplier
        /// reference when a reference element with a code attribute exists, and "Fail" otherwise;
        /// status becomes true only on success. An empty reply skips loading, so the lookup finds
        /// nothing and the result is "Fail".
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string STATUS = string.Empty;
            try
            {

                XmlDocument xmldoc = new XmlDocument();
                if (!string.IsNullOrEmpty(BookingRS))
                    xmldoc.LoadXml(BookingRS);

                HotelBookRS objhBookRS = new HotelBookRS();

                XmlNode BookingConfirmationNode = xmldoc.SelectSingleNode("//response/reference");

                objhBookRS.FileBookingId = BookingRQ.FileBookingId;
                objhBookRS.Status = "Fail";

                if (BookingConfirmationNode != null)
                {
                    try
                    {
                        // A reference element without a code attribute throws here before status
                        // is set, which leaves status false and the result "Fail".
                        objhBookRS.SupplierRef = BookingConfirmationNode.Attributes["code"].Value;
                        status = true;

                        objhBookRS.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WHL", false);
                    }
                }

                STATUS = Common.Serialize(objhBookRS);

            }
            catch (Exception ex)
            {
                // Only an exception outside the inner block reaches this point, and the method
                // then returns an empty string.
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WHL", false);
            }

            return STATUS;
        }

        /// <summary>
        /// Sends a cancel query for SupplierRef and returns a serialised HotelCancelRQRS, marked
        /// "Confirmed" when the reply has a reference element and "Fail" otherwise. A failed
        /// supplier call returns the literal text "No Reference Found!", an exception returns its
        /// message, and missing credentials return an empty string.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {


            string sResponse = string.Empty;
            string sMsgOut = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder sbCancel = new StringBuilder();

                    sbCancel.Append("<?xml version='1.0' encoding='UTF-8'?>");
                    sbCancel.Append("<envelope>");
                    sbCancel.Append("<header>");
                    sbCancel.Append("<actor>" + _ClientId + "</actor>");
                    sbCancel.Append("<user>" + _userName + "</user>");
                    sbCancel.Append("<password>" + _password + "</password>");
                    sbCancel.Append("<version>1.6.1</version>");
                    sbCancel.Append("<timestamp>" + DateTime.Now.ToString("yyyyMMddHHmmss") + "</timestamp>");
                    sbCancel.Append("</header>");
                    sbCancel.Append("<query type='cancel' product='hotel'>");
                    sbCancel.Append("<reference code='" +
                                            CancelRequest.SupplierRef +
                                            "'/>");
                    sbCancel.Append("</query>");
                    sbCancel.Append("</envelope>");

                    // The request is archived before sending, so it exists even when the call
                    // fails.
                    Audit.SaveXml("WHL/Cancel/RQ_" + traceid, sbCancel.ToString());
                    // When GetSupplierRS reports failure, the method returns at once without
                    // archiving the reply or logging.
                    if (GetSupplierRS(sbCancel.ToString(), ref sResponse))
                    {
                        try
                        {
                            Audit.SaveXml("WHL/Cancel/RS_" + traceid, sResponse);

                            // Logs are copied before parsing, so they include the cancel response
                            // saved just above.
                            if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1")
                                Audit.CopyLogsByTraceId(traceid, CancelRequest.FileBookingId, "WHL");

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(sResponse);
                            HotelCancelRQRS objhotelcancelRS = new HotelCancelRQRS();
                            objhotelcancelRS.CancelStatus = "Fail";

                            XmlNode confirmationnode = doc.SelectSingleNode("//envelope/response/reference");
                            if (confirmationnode != null)
                            {
                                // SourceId is set only on a confirmed cancellation.
                                objhotelcancelRS.SourceId = (int)HotelSource.GTA;
                                objhotelcancelRS.CancelId = confirmationnode.Attributes["code"].InnerText;
                                objhotelcancelRS.CancelStatus = "Confirmed";
                            }
                            else
                            {
                                // On failure, the supplier reference is echoed back as CancelId.
                                objhotelcancelRS.CancelId = CancelRequest.SupplierRef;
                                objhotelcancelRS.CancelStatus = "Fail";
                            }
                            sMsgOut = Common.Serialize(objhotelcancelRS);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.CancelBooking.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
                        }
                    }
                    else
                    {
                        return "No Reference Found!";
                    }
                }
                else
                    Audit.Add(traceid, EventType.CancelBooking.ToString(), "Credentials Not Found", "", "WHL", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                sMsgOut = ex.Message;
                Audit.Add(traceid, EventType.CancelBooking.ToString(), ex.Message, ex.ToString(), "WHL", false, "", "", 0, 0);
            }
            return sMsgOut;
        }



        /// <summary>
        /// Posts pRequest as UTF-8 XML and puts the reply text in pSearchRS. It returns false when
        /// the body contains "error" or "No hotel available" anywhere (a case-sensitive substring
        /// test), or when any exception occurs; in the exception case pSearchRS holds a serialised
        /// error instead of the reply.
        /// </summary>
        private bool GetSupplierRS(string pRequest, ref string pSearchRS)
        {
            try
            {
                HttpWebRequest mRequest = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                mRequest.ContentType = "text/xml;charset=utf-8";
                mRequest.Method = "POST";
                // Compressed replies are requested, but only a gzip Content-Encoding is unwrapped
                // below.
                mRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");

                byte[] bytes = Encoding.UTF8.GetBytes(pRequest);
                using (Stream outputStream = mRequest.GetRequestStream())
                {
                    outputStream.Write(bytes, 0, bytes.Length);
                    outputStream.Close();
                }
                using (HttpWebResponse mResponse = (HttpWebResponse)mRequest.GetResponse())
                {
                    StreamReader res;
                    if (mResponse.Headers.Get("Content-Encoding") != null && mResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        res = new StreamReader(new System.IO.Compression.GZipStream(mResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        res = new StreamReader(mResponse.GetResponseStream());

                    // Removing this exact double-quoted declaration lets several replies be
                    // concatenated inside HotelResults, since a declaration in the middle of a
                    // document would make LoadXml fail. Other spellings of the declaration are
                    // left in place.
                    pSearchRS = res.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");
                    if (pSearchRS.Contains("error") || pSearchRS.Contains("No hotel available"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Callers that archive pSearchRS after a failure therefore store this error text.
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delegates to Credentials.getCredentials, which fills the three credential fields by ref;
        /// traceid is passed as it stands at call time.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _ClientId, traceid, "WHL", true);
        }





        /// <summary>
        /// Builds a get_deadline query from RoomTypeCode fields 2 and 1 and HotelId field 1, posts
        /// it, and returns the raw reply text whether or not the call succeeded.
        /// </summary>
        private string get_deadline(HotelBookRQ GetDeadlineRequest)
        {
            String pResponse = String.Empty;

            var sb = new StringBuilder();
            sb.Append("<?xml version='1.0' encoding='UTF-8'?>");
            sb.Append("<envelope>");
            sb.Append("<header>");
            sb.Append("<actor>" + _ClientId + "</actor>");
            sb.Append("<user>" + _userName + "</user>");
            sb.Append("<password>" + _password + "</password>");
            sb.Append("<version>1.6.2</version>");
            sb.Append("</header>");
            sb.Append("<query type='get_deadline' product='hotel'>");
            sb.Append("<availability id='" + GetDeadlineRequest.Accommodation.RoomTypeCode.Split('|')[2] + "'></availability>");
            sb.Append("<hotel id='" + GetDeadlineRequest.Accommodation.HotelId.Split('|')[1] + "'></hotel>");
            sb.Append("<agreement code='" + GetDeadlineRequest.Accommodation.RoomTypeCode.Split('|')[1] + "'></agreement>");
            sb.Append("</query>");
            sb.Append("</envelope>");
            GetSupplierRS(sb.ToString(), ref pResponse);

            return pResponse;

        }
        /// <summary>
        /// Translates a one-letter code to text. Unknown codes come back unchanged, as they do in
        /// the lookup methods below, except ImageCategory.
        /// </summary>
        public string description(string code)
        {
            switch (code)
            {
                case "H": return "historycal";
                case "M": return "modern";
                case "T": return "traditional";
                default: return code;
            }
        }

        /// <summary>
        /// Maps a facility code to a label; "active" maps to an empty string.
        /// </summary>
        public string Facilities(string code)
        {
            switch (code)
            {
                case "tvsat": return "satellite TV";
                case "rfacilities": return "facilities for disabled people";
                case "safe": return "safe box";
                case "pantsiron": return "pants iron";
                case "flatiron": return "flat iron";
                case "paytv": return "pay-per-view tv";
                case "rtelephone": return "telephone";
                case "modem": return "cable network connection";
                case "rairconditioning": return "airconditioning";
                case "coach_dropoff": return "coach dropoff";
                case "conference": return "conference";
                case "coach_parking": return "coach parking";
                case "park_bus": return "park bus";
                case "garage_auto": return "garage";
                case "pool_close": return "close pool";
                case "pool_open": return "open pool";
                case "pool_hot": return "hot pool";
                case "facilities": return "services for disabled";
                case "active": return "";
                case "park_auto": return "parking possibilities";
                default: return code;
            }
        }


        /// <summary>
        /// Supplies the room-basis prefix of each board-basis entry built in GetRoomRS.
        /// </summary>
        public string RoomMealType(string code)
        {
            switch (code)
            {
                case "RB": return "Overnight and breakfast";
                case "RL": return "Overnight and lunch";
                case "RD": return "Overnight and dinner";
                case "RO": return "Overnight only";
                case "FB": return "Full board";
                default: return code;
            }
        }


        /// <summary>
        /// Turns a meal_basis code into the description that MapHotelBoardBasis maps. GetRoomRS
        /// also compares this text directly, so changing a description changes meal matching.
        /// </summary>
        public string getMealType(string code)
        {
            switch (code)
            {
                case "Q": return "Italiana";
                case "F": return "Box breakfast";
                case "X": return "No breakfast";
                case "C": return "Continental";
                case "H": return "Hot Buffet";
                case "D": return "Self Catering";
                case "I": return "Israeli";
                case "Z": return "Room Service American";
                case "T": return "Scottish";
                case "N": return "Breakfast for 2 people";
                case "E": return "English";
                case "R": return "Irish";
                case "S": return "Scandinavian";
                case "A": return "American";
                case "L": return "A la carte";
                case "J": return "English Buffet";
                case "O": return "Room Service(Continental)";
                case "P": return "Small breakfast";
                case "Y": return "Brunch";
                case "G": return "Danish";
                case "2": return "Continental Breakfast";
                case "U": return "Buffet";
                case "B": return "Cold Buffet";
                case "8": return "Afternoon Tea";
                case "K": return "Grab &amp; Go Breakfast";
                case "M": return "Grab &amp; Go";
                default: return code;
            }
        }
        /// <summary>
        /// Maps a location code to a label.
        /// </summary>
        public string getLocation(string code)
        {
            switch (code)
            {
                case "01": return "City center";
                case "02": return "Airport";
                case "03": return "Railway station";
                case "04": return "Port";
                case "05": return "Sea/Beach";
                case "06": return "Open country";
                case "07": return "Mountains";
                case "08": return "Periferals";
                case "09": return "Close to city centre";
                default: return code;
            }
        }

        /// <summary>
        /// Maps a country code to an upper-case country name.
        /// </summary>
        private string getCountry(string code)
        {
            switch (code)
            {
                case "F": return "FRANCE";
                case "AL": return "ALBANIA";
                case "A": return "AUSTRIA";
                case "AU": return "ARUBA";
                case "BS": return "BAHAMAS";
                case "AI": return "ANGUILLA";
                case "EI": return "IRELAND";
                case "I": return "ITALY";
                case "WB": return "BARBADOS";
                case "B": return "BELGIUM";
                case "CV": return "CAPO VERDE";
                case "CN": return "CHINA";
                case "CR": return "CROATIA";
                case "CU": return "CYPRUS";
                case "C": return "CZECH REPUBLIC";
                case "EM": return "UNITED ARAB EMIRATES";
                case "DR": return "DOMINICAN REPUBLIC";
                case "D": return "GERMANY";
                case "GR": return "GREECE";
                case "H": return "HUNGARY";
                case "MV": return "MALDIVES";
                case "MW": return "MALTA";
                case "ME": return "MEXICO";
                case "M": return "MOROCCO";
                case "NL": return "NETHERLANDS";
                case "P": return "PORTUGAL";
                case "PT": return "PUERTO RICO";
                case "SL": return "SLOVENIA";
                case "E": return "SPAIN";
                case "TH": return "THAILAND";
                case "TR": return "TURKEY";
                case "GB": return "UNITED KINGDOM";
                case "US": return "UNITED STATES";
                case "VN": return "VIRGIN ISLANDS (US)";
                default: return code;
            }
        }
        /// <summary>
        /// Maps an image category id to a label; any id not listed gives an empty string, unlike
        /// the other lookups.
        /// </summary>
        private string ImageCategory(string ICategoryId)
        {
            string information = string.Empty;
            switch (ICategoryId)
            {
                case "1": information = "Bedroom"; break;
                case "2": information = "Dining room"; break;
                case "3": information = "Hall"; break;
                case "4": information = "Restaurant"; break;
                case "5": information = "External view"; break;
                case "6": information = "Suite"; break;
                case "7": information = "Deluxe room"; break;
                case "8": information = "Bathroom"; break;
                case "9": information = "Pool"; break;
                case "10": information = "Conference room"; break;
                case "11": information = "Bar"; break;
                case "12": information = "Spa"; break;
                case "13": information = "Solarium"; break;
                case "14": information = "Gymnasium"; break;
                case "15": information = "Breakfast room"; break;
                case "16": information = "Garden"; break;
                case "17": information = "Terrace"; break;
                case "18": information = "Tennis court"; break;
                case "19": information = "Soccer court"; break;
                case "20": information = "Bedroom"; break;
                case "21": information = "Admission"; break;
                case "22": information = "Entrance"; break;
                case "23": information = "View"; break;
                case "24": information = "Lobby"; break;
                case "25": information = "Banquet room"; break;
                case "26": information = "Map"; break;
                case "27": information = "Stairs"; break;
                case "28": information = "Gazebo"; break;
                case "29": information = "Hallway"; break;
                case "30": information = "Living Room"; break;
                case "31": information = "Indoor"; break;
                case "32": information = "Casinò"; break;
                case "33": information = "Veranda"; break;
                case "34": information = "Beach"; break;
                case "35": information = "Tradition"; break;
                case "36": information = "Buffet"; break;
                case "37": information = "Turkish Steam Bath"; break;
                case "38": information = "Heated Swimmingpool"; break;
                case "39": information = "Sauna"; break;
                case "40": information = "Room - Classic"; break;
                case "41": information = "Indoor Swimmingpool"; break;
                case "42": information = "Kitchen"; break;
                case "43": information = "Meeting Room"; break;
                case "44": information = "Games Room"; break;
                case "45": information = "Bowling"; break;
                case "46": information = "Sauna"; break;
                case "47": information = "Golf Course"; break;
                case "48": information = "Room - Superior"; break;
                case "49": information = "Room - Family"; break;
                case "50": information = "Room - Junior Suite"; break;
                case "51": information = "Jacuzzi"; break;
                case "52": information = "Internet Point"; break;
                case "53": information = "Restaurant"; break;
                case "54": information = "Hall"; break;
                case "55": information = "Room - Single"; break;
                case "56": information = "Living Room"; break;
                case "57": information = "Breakfast"; break;
                case "58": information = "Room - Suite"; break;
                case "59": information = "Apartment"; break;
                case "60": information = "Room - Executive"; break;
                case "61": information = "Cottage"; break;
                case "62": information = "Room - Double"; break;
                case "63": information = "Beauty Center"; break;
                case "64": information = "Logo"; break;
                case "65": information = "Disco"; break;
                case "66": information = "Lobby"; break;
                case "67": information = "Lobby"; break;
                case "68": information = "Room - Double"; break;
                case "69": information = "Restaurant"; break;
                case "70": information = "Garage"; break;
                case "71": information = "Room - Detail"; break;
                case "72": information = "Room - Deluxe"; break;
                case "73": information = "Facade"; break;
                case "74": information = "Wellness Center"; break;
                case "75": information = "Parking"; break;
                case "76": information = "Exterior"; break;
                case "77": information = "Congress Centre"; break;
                case "78": information = "Recreation Ground"; break;
                case "79": information = "Room - Triple"; break;
                case "80": information = "Hotel Position"; break;
                case "81": information = "Breakfast Room"; break;
                case "82": information = "Activities"; break;
                case "83": information = "Room - Twin"; break;
                case "84": information = "Room - Business Suite"; break;
                case "85": information = "Li Galli Room"; break;
                case "86": information = "Apartment Sirene"; break;
                case "87": information = "Apartment Bizantino"; break;
                case "88": information = "Apartment Saraceno"; break;
                case "89": information = "Putting Green"; break;
                case "90": information = "Promenade"; break;
                case "91": information = "Hotel Detail"; break;
                case "92": information = "Room - Quadruple"; break;
                case "93": information = "Apartment Giunone"; break;
                case "94": information = "Apartment Mercurio"; break;
                case "95": information = "Apartment Diana"; break;
                case "96": information = "Apartment Nettuno"; break;
                case "97": information = "Apartment Saraceno"; break;
                case "98": information = "Apartment Minerva"; break;
                case "99": information = "Outdoor Bar"; break;
                case "100": information = "Indoor Bar"; break;
                case "101": information = "Outdoor Restaurant"; break;
                case "102": information = "Panoramic Restaurant"; break;
                case "103": information = "Winter Garden"; break;
                case "104": information = "Relax Room"; break;
                case "105": information = "Sea"; break;
                case "106": information = "Wine Cellar"; break;
                case "107": information = "Fireplace"; break;
                case "108": information = "Basketball Court"; break;
                case "109": information = "Pine Forest"; break;
                case "110": information = "Wall Painting"; break;
                case "111": information = "Wine Cellar"; break;
                case "112": information = "Room - Comfort"; break;
                case "113": information = "Landscape"; break;
                case "114": information = "Bathroom - Suite"; break;
                case "115": information = "Trullo"; break;
                case "116": information = "Park"; break;
                case "117": information = "Roof Garden"; break;
                case "118": information = "Apartment"; break;
                case "119": information = "Apartment"; break;
                case "120": information = "Pub"; break;
                case "121": information = "Lounge Bar"; break;
                case "122": information = "Gift Shop"; break;
                case "123": information = "Studio Apartment"; break;
                case "124": information = "Two - room Apartment"; break;
                case "125": information = "Amphiteather"; break;
                case "126": information = "Writing desk"; break;
                case "127": information = "Villa"; break;
                case "128": information = "Bungalow"; break;
                case "129": information = "Patio"; break;
                case "130": information = "Villa detail"; break;
                case "131": information = "Detail"; break;
                case "132": information = "Room - Gran Deluxe"; break;
                case "133": information = "Chapel"; break;
                case "134": information = "Church"; break;
                case "135": information = "Sorroundings"; break;
                case "136": information = "Apartment"; break;
                case "137": information = "Apartment - Detail"; break;
                case "138": information = "Ski Resort"; break;
                case "139": information = "Relaxation"; break;
                case "140": information = "Wading Pool"; break;
                case "141": information = "Mountain"; break;
                case "142": information = "Depandance"; break;
                case "143": information = "Room - Double Club"; break;
                case "144": information = "Room - Club Twin"; break;
                case "145": information = "Room - Club Single"; break;
                case "146": information = "Room - Guest"; break;
                case "147": information = "Aerial View"; break;
                case "148": information = "Business Centre"; break;
                case "149": information = "Dining Area"; break;
                case "150": information = "Hot Spring"; break;
                case "151": information = "Ballroom"; break;
                case "152": information = "Health Club"; break;
                case "153": information = "Night Club"; break;
                case "154": information = "Balcony"; break;
                case "155": information = "Floor Plan"; break;
                case "156": information = "Japanese style room"; break;
                case "157": information = "View of skyline"; break;
                case "158": information = "Swimming Pool"; break;
                case "159": information = "Theatre"; break;
                case "160": information = "Bunk - Bed Room"; break;
                case "161": information = "Salotto"; break;
                case "162": information = "Standard Room"; break;
                case "163": information = "Scenario"; break;
                case "164": information = "Soggiorno E Angolo Cottura"; break;
                case "165": information = "Camera Junior Suite"; break;
                case "166": information = "Camera Vista Mare"; break;
                case "167": information = "Superior Room"; break;
                case "168": information = "Economy Room"; break;
                case "169": information = "Standard Room"; break;
                case "170": information = "Library"; break;
                case "171": information = "Athenian Panorama Room"; break;
                case "172": information = "Caffetteria"; break;
                case "173": information = "Villette"; break;
                case "174": information = "Dettagli Strutturali"; break;
                case "175": information = "Imperial Suite"; break;
                case "176": information = "Junior Suite Deluxe Room"; break;
                case "177": information = "Chalet"; break;
                case "178": information = "Mountain"; break;
                case "179": information = "Dormitory"; break;
                case "180": information = "Dormitory 4 Pax"; break;
                case "181": information = "Dormitory 6 Pax"; break;
                case "182": information = "Dormitory 8 Pax"; break;
                case "183": information = "Premium Lake View Room"; break;
                case "184": information = "Spa"; break;
                case "185": information = "Executive Junior Suite Room"; break;
                case "186": information = "Superior Bathroom"; break;
                case "187": information = "Outdoor Swimmingpool"; break;
                case "188": information = "Signature Room"; break;
                case "189": information = "Signature Lake Side Room"; break;
                case "190": information = "Room - Single"; break;
                case "191": information = "Reception"; break;
                case "192": information = "Detail"; break;
                case "193": information = "Business Room"; break;
                case "194": information = "Budget Room"; break;
                case "195": information = "Deluxe Suite Room"; break;
            }
            return information;
        }

        /// <summary>
        /// Uses the same pipe-joined encoding as EncryptInfo, but takes the third field as text
        /// instead of a date.
        /// </summary>
        private string GetInfo(string total, string currency, string Cancelpolicy)
        {
            string strInfo = string.Empty;
            strInfo = total + "|" + currency + "|" + Cancelpolicy;

            return EncryptDecryptData.Encode(strInfo);
        }
        /// <summary>
        /// Encodes "total|currency|yyyy-MM-dd" through EncryptDecryptData.Encode; GetRoomRS appends
        /// the result to each room type code.
        /// </summary>
        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            string strInfo = string.Empty;
            strInfo = total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd");



            return EncryptDecryptData.Encode(strInfo);
        }


        /// <summary>
        /// Turns supplier room type codes into the per-room descriptions that GetRoomRS merges into
        /// room names.
        /// </summary>
        private string getRoomType(string code)
        {
            switch (code)
            {
                case "sgl": return "Single Room";
                case "tsu": return "Twin For Sole Use Room";
                case "twn": return "Twin Room";
                case "dbl": return "Double Room";
                case "trp": return "Triple Room";
                case "qud": return "Quadruple Room";
                case "fam": return "Family Room";
                default: return code;
            }
        }

        /// <summary>
        /// Gives a room type's guest capacity as text. GetBookingRQ parses it with int.Parse, so an
        /// unknown code, which comes back unchanged, parses only if it is numeric.
        /// </summary>
        private string getRoomPax(string code)
        {
            switch (code)
            {
                case "sgl": return "1";
                case "tsu": return "1";
                case "twn": return "2";
                case "dbl": return "2";
                case "trp": return "3";
                case "qud": return "4";
                case "fam": return "4";
                default: return code;
            }
        }

        /// <summary>
        /// Builds a track query with a fixed timestamp and reference code, posts it and discards
        /// the reply.
        /// </summary>
        private void bookDetail()
        {
            string strResponse = string.Empty;

            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.Append("<envelope>");
            sb.Append("<header>");
            sb.Append("<actor>" + _ClientId + "</actor>");
            sb.Append("<user>" + _userName + "</user>");
            sb.Append("<password>" + _password + "</password>");
            sb.Append("<version>1.6.1</version>");
            sb.Append("<timestamp>20030423170100</timestamp>");
            sb.Append("</header>");
            sb.Append("<query type=\"track\" product=\"hotel\">");
            sb.Append("<reference code=\"BOOK98851\"/>");
            sb.Append("</query>");
            sb.Append("</envelope>");

            GetSupplierRS(sb.ToString(), ref strResponse);

        }

        /// <summary>
        /// One entry per caret segment of a room type code: the raw type field, whether it carries
        /// a hyphen child suffix, and its pax count from getRoomPax.
        /// </summary>
        public class TypeOfRooms
        {
            public string RoomType { get; set; }
            public bool Extrabed { get; set; }
            public int NumOfPax { get; set; }

        }
    }
}
