/*
 * Plain data types passed between callers and a hotel supplier source, covering search, price,
 * book and cancel. Program and the tests read and write them with XmlSerializer, which needs
 * public settable properties and the implicit parameterless constructors they have. IHotel is the
 * contract a source implements. Search fills a response the caller created and passes by ref,
 * while Price, Book and CancelBookingRQRS return text.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace HotelBookingEngine
{
    public enum HotelSource
    {
        GTA
    }

    /// <summary>
    /// One supplier account. Credentials.getCredentials picks the entry whose SupplierName matches
    /// exactly, such as "WHL" in the tests.
    /// </summary>
    public class AgentSupplierMapping
    {
        public string SupplierName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ClientId { get; set; }
    }

    public class GeneralInfo
    {
        public string ClientNationality { get; set; }
        public string RequestedCurrency { get; set; }
    }

    public class CurrencyConversion
    {
        public string FromCurrency { get; set; }
        public decimal CurrentConversionFactor { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }
        /// <summary>
        /// The number of days CancelPolicy subtracts from a supplier deadline before showing it or
        /// starting a penalty.
        /// </summary>
        public int PrePaymentDeadline { get; set; }
    }

    public class StayDateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class HotelRef
    {
        /// <summary>
        /// Holds a GTHotelId|supplierCode pair, such as GT1002|H1002 in the tests.
        /// </summary>
        public string HotelId { get; set; }
    }

    public class HotelCity
    {
        /// <summary>
        /// In the tests this is a comma list of city codes, such as "LON,EDI", and stays from every
        /// listed city come back together.
        /// </summary>
        public string WhlCode { get; set; }
        public string WhlHC { get; set; }
        public string CountryCode { get; set; }
        public string GTCityId { get; set; }
        public string CityName { get; set; }
    }

    public class GuestCount
    {
        /// <summary>
        /// The tests use "10" for adults and "8" for children. For children, Age holds a comma list
        /// of ages whose length equals Count.
        /// </summary>
        public string PaxCode { get; set; }
        public int Count { get; set; }
        public string Age { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCount[] GuestCounts { get; set; }
    }

    public class Request
    {
        public string MealType { get; set; }
        public HotelRef HotelRef { get; set; }
        public HotelCity HotelCity { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public RoomStayCandidatesType[] Rooms { get; set; }
    }

    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public Agent Agent { get; set; }
        public Request Request { get; set; }
        /// <summary>
        /// The static hotel table read by HotelProperty. As a public property, it goes through
        /// XmlSerializer together with the rest of the request.
        /// </summary>
        public DataSet dsHotelData { get; set; }
    }

    public class Filter
    {
        /// <summary>
        /// A comma list of distinct star ratings built by HotelProperty.GetCommonHotelInfo, such as
        /// "4,3".
        /// </summary>
        public string HotelRating { get; set; }
        /// <summary>
        /// A comma list of meal codes, which the tests expect as "BB,RO".
        /// </summary>
        public string Meals { get; set; }
    }

    public class BasicPropertyInfoType
    {
        /// <summary>
        /// Replaced with GTHotelId|supplierCode when the static data has a matching row.
        /// </summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
        public string CnxPolicy { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }
        public decimal TotalAmount { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
    }

    public class HotelSearchRS
    {
        public List<HotelStay> HotelStays { get; set; }
        public Filter Filter { get; set; }
    }

    public class BasicAmenity
    {
        public string Amenities { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        /// <summary>
        /// This is the only basis value. getDefaultCancelPolicy sets it for a full-stay charge.
        /// </summary>
        FullStay
    }

    public class AmountPercentType
    {
        public decimal Amount { get; set; }
        public int NmbrOfNights { get; set; }
        public AmountPercentTypeBasisType BasisType { get; set; }
    }

    public class CancelPenaltyType
    {
        /// <summary>
        /// CancelPolicy fills Start and End with date-only values.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public AmountPercentType AmountPercent { get; set; }
    }

    public class CancelPenaltiesType
    {
        /// <summary>
        /// getDefaultCancelPolicy replaces this whole array with a single penalty.
        /// </summary>
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CommonCancelPolicy
    {
        public decimal Amount { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Room { get; set; }
    }

    public class RoomsType
    {
        /// <summary>
        /// An opaque code returned by Price and sent back in Accommodation.RoomTypeCode to book
        /// that room.
        /// </summary>
        public string RoomTypeCode { get; set; }
        public string RoomType { get; set; }
        public string RoomDescription { get; set; }
        public string BoardBasis { get; set; }
        /// <summary>
        /// The master board code, such as BB. BoardBasis instead holds counted display text like "2
        /// x Overnight and breakfast-English".
        /// </summary>
        public string FilterMealType { get; set; }
        public decimal TotalPrice { get; set; }
        public string CnxPolicy { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public string Offer { get; set; }
        public string AdditionalDetails { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
    }

    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        public DateTime TimeStamp { get; set; }
        public int SourceId { get; set; }
        /// <summary>
        /// Becomes GTHotelId|supplierCode once GetHotelData prefixes the GT id.
        /// </summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public string GTCityId { get; set; }
        public string CountryCode { get; set; }
        public string CityName { get; set; }
        public RoomsType[] RoomTypes { get; set; }
    }

    public class Accommodation
    {
        public string HotelId { get; set; }
        public string RoomTypeCode { get; set; }
        public string OfferId { get; set; }
    }

    public class Guest
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Age { get; set; }
    }

    public class BookRoom
    {
        public int TotalAdult { get; set; }
        public int TotalChild { get; set; }
        public Guest[] Adults { get; set; }
        /// <summary>
        /// Null for rooms without children in the tests, with TotalChild left at zero.
        /// </summary>
        public Guest[] Childs { get; set; }
    }

    public class HotelBookRQ
    {
        public string TraceId { get; set; }
        public string FileBookingId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public Agent Agent { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public Accommodation Accommodation { get; set; }
        public BookRoom[] Rooms { get; set; }
    }

    public class HotelBookRS
    {
        public string FileBookingId { get; set; }
        public string Status { get; set; }
        public string SupplierRef { get; set; }
    }

    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public string FileBookingId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string SupplierRef { get; set; }
        public int SourceId { get; set; }
        /// <summary>
        /// Filled in on the returned copy: the tests expect a CX-prefixed CancelId and the status
        /// "Confirmed".
        /// </summary>
        public string CancelId { get; set; }
        public string CancelStatus { get; set; }
    }

    public interface IHotel
    {
        /// <summary>
        /// Adds stays to a response whose HotelStays and Filter the caller has already created, as
        /// Program and the tests do.
        /// </summary>
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        /// <summary>
        /// Returns a serialised HotelRoomRS. HotelId is the GTHotelId|supplierCode pair.
        /// </summary>
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        /// <summary>
        /// Returns a serialised HotelBookRS, or an empty string when the agent has no account for
        /// the supplier, as the tests check.
        /// </summary>
        string Book(HotelBookRQ BookRequest);
        /// <summary>
        /// Returns a serialised HotelCancelRQRS on success, and the plain text "No Reference
        /// Found!" for an unknown supplier reference.
        /// </summary>
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }
}
