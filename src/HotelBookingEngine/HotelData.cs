/*
 * Reads static hotel data from the XML file named by the HotelStaticData setting and uses it to
 * enrich supplier results. HotelStaticData filters that file's first table by country or by GT
 * hotel id. HotelProperty copies the GT id, name, star rating and facilities onto search stays and
 * room responses. MapHotelBoardBasis folds meal names into five master codes, and HotelRoomsInfo
 * counts repeated room names for display.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;

namespace HotelBookingEngine
{
    public class HotelStaticData
    {
        public string CountryCode { get; set; }
        public string GTHotelId { get; set; }

        public DataSet GetHotelDetail()
        {
            return GetHotels("CountryCode", CountryCode);
        }

        public DataSet GetHotelDetailByGTHotelId()
        {
            DataSet hotels = GetHotels("GTHotelId", GTHotelId);
            // Returns null, not an empty set, when no row has that id, so callers must check
            // before reading rows.
            return hotels.Tables[0].Rows.Count > 0 ? hotels : null;
        }

        private static DataSet GetHotels(string column, string value)
        {
            DataSet all = new DataSet();
            // The whole file is parsed again on every call.
            all.ReadXml(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["HotelStaticData"]));
            DataSet hotels = new DataSet();
            // Clone copies the schema only, so the result has all columns and only the matching
            // rows.
            hotels.Tables.Add(all.Tables[0].Clone());
            foreach (DataRow row in all.Tables[0].Rows)
            {
                // Cells are compared as strings, and a DBNull cell reads as an empty string.
                if (Convert.ToString(row[column]) == value)
                    hotels.Tables[0].ImportRow(row);
            }
            return hotels;
        }
    }

    public static class HotelProperty
    {
        public static void GetCommonHotelInfo(DataSet dsHotelData, string supplier, ref HotelSearchRS response, ref HotelStay hotelStay)
        {
            string hotelCode = hotelStay.BasicPropertyInfo.HotelCode;
            // The column named after the supplier holds that supplier's hotel code. A stay without
            // a matching row is left unchanged.
            DataRow row = dsHotelData.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(o => Convert.ToString(o[supplier]) == hotelCode);
            if (row == null)
                return;

            // The code becomes GTHotelId|supplierCode, such as GT1001|H1001, which is the form
            // callers later send back as a hotel id.
            hotelStay.BasicPropertyInfo.HotelCode = row["GTHotelId"] + "|" + hotelCode;
            hotelStay.BasicPropertyInfo.HotelName = Convert.ToString(row["HotelName"]);
            hotelStay.BasicPropertyInfo.StarRating = GetStarRating(Convert.ToString(row["StarRating"]));
            // Builds a comma list of ratings in the order first seen: a 4-star hotel then a 3-star
            // one gives "4,3".
            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(hotelStay.BasicPropertyInfo.StarRating)) response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + hotelStay.BasicPropertyInfo.StarRating;
        }

        public static void GetHotelData(ref HotelRoomRS hotelRoomRS, DataSet dsHotelData, ref BasicAmenity amenity, ref string otherFacilities)
        {
            // Only the first row is used, so the set should hold just the requested hotel, as
            // GetHotelDetailByGTHotelId returns. An empty table throws.
            DataRow row = dsHotelData.Tables[0].Rows[0];
            hotelRoomRS.HotelCode = row["GTHotelId"] + "|" + hotelRoomRS.HotelCode;
            hotelRoomRS.HotelName = Convert.ToString(row["HotelName"]);
            hotelRoomRS.StarRating = GetStarRating(Convert.ToString(row["StarRating"]));
            amenity.Amenities = Convert.ToString(row["Amenities"]);
            otherFacilities = Convert.ToString(row["Facilities"]);
        }

        public static void GetCityInfo(ref HotelRoomRS hotelRoomRS, HotelCity hotelCity)
        {
            hotelRoomRS.CityName = hotelCity.CityName;
        }

        public static string GetStarRating(string rating)
        {
            // Keeps the leading digits after trimming: " 4 stars" gives "4" and "4.5" gives "4".
            // Text starting with a non-digit gives an empty string.
            return new string(rating.Trim().TakeWhile(char.IsDigit).ToArray());
        }
    }

    public static class MapHotelBoardBasis
    {
        private static readonly string[] MasterBoardBasis = { "RO", "BB", "HB", "FB", "AI" };

        public static string GetMappedBoardBasis(string boardBasis)
        {
            // Master codes match in any case and are returned upper-case, so "hb" gives "HB".
            if (IsMasterBoardBasis(boardBasis))
                return boardBasis.ToUpper();
            if (string.Equals(boardBasis, "No breakfast", StringComparison.OrdinalIgnoreCase) || string.Equals(boardBasis, "Self Catering", StringComparison.OrdinalIgnoreCase))
                return "RO";
            // Any other name, including a null-free unknown like "Continental", maps to "BB".
            return "BB";
        }

        public static bool IsMasterBoardBasis(string boardBasis)
        {
            // A null boardBasis throws here, before any mapping is tried.
            return MasterBoardBasis.Contains(boardBasis.ToUpper());
        }
    }

    public static class HotelRoomsInfo
    {
        public static string GetHotelRoomInfo(List<string> rooms)
        {
            // Equal names are grouped in order of first appearance: Double, Double, Single gives
            // "2 x Double, 1 x Single".
            return string.Join(", ", rooms.GroupBy(o => o).Select(o => o.Count() + " x " + o.Key));
        }
    }
}
