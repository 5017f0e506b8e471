/*
 * Small shared helpers: an XML serialiser driven by the object's runtime type, a lookup of
 * supplier account details from an agent's mappings, and a Base64 encoder of UTF-8 text. It also
 * declares the EventType values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using HotelBookingEngine;

namespace Core
{
    public enum EventType
    {
        Search,
        SearchHRoom,
        Book,
        CancelBooking
    }

    public static class Common
    {
        public static string Serialize(object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                // Uses value.GetType(), so a derived object is written with its own members. A
                // null value throws.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }

    public static class Credentials
    {
        public static bool getCredentials(List<AgentSupplierMapping> mappings, ref string userName, ref string password, ref string clientId, string traceId, string supplier, bool flag)
        {
            // Takes the first mapping whose SupplierName equals supplier, compared
            // case-sensitively. A null list or no match returns false and leaves the three ref
            // values as they were.
            AgentSupplierMapping mapping = mappings?.FirstOrDefault(o => o.SupplierName == supplier);
            if (mapping == null)
                return false;

            userName = mapping.UserName;
            password = mapping.Password;
            clientId = mapping.ClientId;
            return true;
        }
    }

    public static class EncryptDecryptData
    {
        public static string Encode(string text)
        {
            // The text's UTF-8 bytes become Base64: "x" gives "eA==". A null text throws
            // ArgumentNullException.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
