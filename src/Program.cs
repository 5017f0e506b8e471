/*
 * A command-line entry point. The first argument picks search, price, book or cancel, and the
 * second is the path of an XML request file. For price, a third argument gives the hotel id. The
 * result is printed to standard output.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using Core;
using HotelBookingEngine;
using HotelSources;

// HotelActionURL is read through the type, so it is shared by every WHL instance and must be set
// before the first call.
WHL.HotelActionURL = ConfigurationManager.AppSettings["WHLActionURL"];
IHotel hotel = new WHL();

// An unknown command prints nothing. Missing arguments throw IndexOutOfRangeException.
switch (args[0])
{
    case "search":
        // Search adds to these lists, so both must exist before the call.
        HotelSearchRS response = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new Filter() };
        hotel.Search(Read<HotelSearchRQ>(args[1]), ref response);
        Console.WriteLine(Common.Serialize(response));
        break;
    case "price":
        Console.WriteLine(hotel.Price(Read<HotelSearchRQ>(args[1]), args[2]));
        break;
    case "book":
        Console.WriteLine(hotel.Book(Read<HotelBookRQ>(args[1])));
        break;
    case "cancel":
        Console.WriteLine(hotel.CancelBookingRQRS(Read<HotelCancelRQRS>(args[1])));
        break;
}

// Opens the file and deserialises it as T. A missing file or a document of another type throws.
static T Read<T>(string path)
{
    using (FileStream file = File.OpenRead(path))
        return (T)new XmlSerializer(typeof(T)).Deserialize(file);
}
