/*
 * Plain data classes that the rest of the app fills and reads; they only hold values and do no
 * I/O. Module keeps its settings as key/text Option pairs, and Enabled and Order read two of them
 * with case-insensitive keys and fixed defaults. The subclasses and nested classes add
 * type-specific fields, mostly as raw strings. HTMLModule.Clone and Punchcard.Copy copy to
 * different depths: Clone shares Option objects, while Copy recreates them and the status.
 */
using System;
using System.Collections.Generic;

namespace ixnolor
{
    // The app's model classes: content.xml modules, data files, locations and the services' JSON.

    public class Option
    {
        /// <summary>
        /// Keys are matched by the readers. Enabled and Order ignore case, while lookups elsewhere
        /// that use Equals, such as the theme keys, are case-sensitive.
        /// </summary>
        public string Key { get; set; }
        public string Text { get; set; }
    }

    public class Module
    {
        public string ID { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Starts as an empty list but can be set to null, which Enabled and Order check for.
        /// </summary>
        public List<Option> Options { get; set; } = new List<Option>();

        // content.xml and the drawer give a module options "enabled" ("true"/"false") and "order"
        public bool Enabled
        {
            get
            {
                // Only trimmed text equal to true, ignoring case, counts: " TRUE " gives true,
                // while yes, 1, null text or a missing option give false.
                Option opt = Options == null ? null : Options.Find(o => string.Equals(o.Key, "enabled", StringComparison.OrdinalIgnoreCase));
                return opt != null && opt.Text != null && opt.Text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public int Order
        {
            get
            {
                Option opt = Options == null ? null : Options.Find(o => string.Equals(o.Key, "order", StringComparison.OrdinalIgnoreCase));
                int iOrder = 0;
                // A missing option or text that int.TryParse rejects gives 0, so "3" yields 3 and
                // "abc" yields 0, the same as an explicit 0.
                if (opt == null || !int.TryParse(opt.Text, out iOrder))
                    return 0;
                return iOrder;
            }
        }
    }

    /// <summary>
    /// Module with page content: a Title, the HTML text and two flags that are only stored here.
    /// </summary>
    public class HTMLModule : Module
    {
        public string Title { get; set; }
        public string HTML { get; set; }
        public bool IsRaw { get; set; }
        public bool IsLoyalTree { get; set; }

        public HTMLModule Clone()
        {
            HTMLModule m = new HTMLModule();
            m.ID = ID;
            m.Type = Type;
            // A new list holding the same Option objects. Adding or removing options on the clone
            // leaves the original alone, but changing an Option's Text changes both. A null list
            // stays null.
            m.Options = Options == null ? null : new List<Option>(Options);
            m.Title = Title;
            m.HTML = HTML;
            m.IsRaw = IsRaw;
            m.IsLoyalTree = IsLoyalTree;
            return m;
        }
    }

    public class URLModule : Module
    {
        /// <summary>
        /// All fields are kept as the strings read, with no parsing here.
        /// </summary>
        public string FileID { get; set; }
        public string Full { get; set; }
        public string URL { get; set; }
        public string Browser { get; set; }
    }

    public class ImageModule : Module
    {
        /// <summary>
        /// Galleries and then Images form a two-level tree; both lists start empty.
        /// </summary>
        public List<ImageGallery> Galleries { get; set; } = new List<ImageGallery>();
    }

    public class ImageGallery
    {
        public string Title { get; set; }
        public List<Image> Images { get; set; } = new List<Image>();
    }

    public class Image
    {
        public string FileID { get; set; }
        public string Full { get; set; }
        public string Title { get; set; }
        public string Medium { get; set; }
        /// <summary>
        /// Width and Height are strings, so callers parse them if they need numbers.
        /// </summary>
        public string Width { get; set; }
        public string Height { get; set; }
        public string YouTubeID { get; set; }
    }

    public class PunchcardModule : Module
    {
        public List<Punchcard> Punchcards { get; set; } = new List<Punchcard>();
    }

    public class Punchcard
    {
        public string ID { get; set; }
        public string Folder { get; set; }
        public string TemplateFolder { get; set; }
        /// <summary>
        /// Metadata and Options are separate key/text lists, and both start empty.
        /// </summary>
        public List<Option> Metadata { get; set; } = new List<Option>();
        public List<Option> Options { get; set; } = new List<Option>();
        public PunchStatus Status { get; set; }

        // A card of its own, so that setting its Status leaves the module's card untouched
        public Punchcard Copy()
        {
            Punchcard p = new Punchcard();
            p.ID = ID;
            p.Folder = Folder;
            p.TemplateFolder = TemplateFolder;

            // A null list on the source leaves the copy's list empty rather than null, so a copy
            // always has both lists.
            if (Metadata != null)
            {
                // Each Option is recreated, so editing the copy's entries never touches the
                // source.
                foreach (Option o in Metadata)
                    p.Metadata.Add(new Option { Key = o.Key, Text = o.Text });
            }

            if (Options != null)
            {
                foreach (Option o in Options)
                    p.Options.Add(new Option { Key = o.Key, Text = o.Text });
            }

            // A null Status stays null; otherwise the copy gets a new PunchStatus with the same
            // three values.
            if (Status != null)
                p.Status = new PunchStatus { PunchId = Status.PunchId, PunchableStatus = Status.PunchableStatus, NumPunches = Status.NumPunches };

            return p;
        }
    }

    // One entry of the loyalty service's /punch/getpunchcount reply
    public class PunchStatus
    {
        public string PunchId { get; set; }
        public int PunchableStatus { get; set; }
        public int NumPunches { get; set; }
    }

    /// <summary>
    /// One coupon. Expiration is kept as text, not as a date.
    /// </summary>
    public class CouponData
    {
        public string ID { get; set; }
        public bool Redeemable { get; set; }
        public bool HasText { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Expiration { get; set; }
    }

    public class MerchantLocation
    {
        /// <summary>
        /// ID and DTOLocationID are two separate integer ids. The coordinates are doubles here,
        /// unlike the string ones in MerchantInfo.
        /// </summary>
        public int ID { get; set; }
        public int DTOLocationID { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string HiddenText { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class ConfigData
    {
        public string AppVersionID { get; set; }
    }

    public class MerchantInfo
    {
        public string MerchantName { get; set; }
        public string BusinessType { get; set; }
        public string BriefDescription { get; set; }
        public string FullDescription { get; set; }
        public string LocationID { get; set; }
        public string DTOID { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// These are strings, unlike MerchantLocation's doubles, so any conversion to numbers
        /// happens elsewhere.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string UTCOffset { get; set; }
        public string HideLocationText { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string WebsiteURL { get; set; }
        /// <summary>
        /// A new MerchantInfo starts with a non-null Environment and Contacts list, so readers of a
        /// fresh object don't meet null there.
        /// </summary>
        public MerchantEnvironment Environment { get; set; } = new MerchantEnvironment();
        public List<Contact> Contacts { get; set; } = new List<Contact>();

        // Miles from the device; -9999 until a position is known (drawn as "N/A")
        public double Distance { get; set; } = -9999;
    }

    // Not named Environment: a class ixnolor.Environment would hide System.Environment
    public class MerchantEnvironment
    {
        /// <summary>
        /// Every amenity is held as a string; yes/no fields such as SmokingAllowed are not turned
        /// into booleans here.
        /// </summary>
        public string SeatingQty { get; set; }
        public string MaxGroupSize { get; set; }
        public string AgeLevelPreference { get; set; }
        public string SmokingAllowed { get; set; }
        public string TakeoutAvailable { get; set; }
        public string DeliveryAvailable { get; set; }
        public string CateringAvailable { get; set; }
        public string Reservations { get; set; }
        public string AlcoholType { get; set; }
        public string MusicType { get; set; }
        public string PetsAllowed { get; set; }
        public string WheelchairAccessible { get; set; }
        public string DressCode { get; set; }
        public string CuisineType1 { get; set; }
        public string CuisineType2 { get; set; }
        public string OnlineReservations { get; set; }
        public string OnlineOrdering { get; set; }
        public string Parking { get; set; }
        public string DisplayAmenities { get; set; }
        public List<string> SeatingLocations { get; set; } = new List<string>();
        public List<string> AcceptedCurrencies { get; set; } = new List<string>();
        /// <summary>
        /// Opening hours are per-day pairs of strings; no time parsing happens in this class.
        /// </summary>
        public List<OperatingDay> OperatingDays { get; set; } = new List<OperatingDay>();
    }

    public class OperatingDay
    {
        public string DayOfWeek { get; set; }
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }
    }

    public class Contact
    {
        public string ContactType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class Menu
    {
        public string Name { get; set; }
        public string MenuDescription { get; set; }
        public string MenuNote { get; set; }
        public string UID { get; set; }
        public string Language { get; set; }
        public List<MenuItemGroup> MenuItemGroups { get; set; } = new List<MenuItemGroup>();
    }

    public class MenuItemGroup
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string MenuGroupDescription { get; set; }
        public string MenuGroupNote { get; set; }
        public List<MenuItem> MenuItems { get; set; } = new List<MenuItem>();
    }

    public class MenuItem
    {
        public string UID { get; set; }
        public string MenuItemName { get; set; }
        public string MenuItemDescription { get; set; }
        public string MenuItemPrice { get; set; }
        public string MenuItemCalories { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// The constructor sets this list rather than a property initializer; the effect is the
        /// same, an empty list on each new item.
        /// </summary>
        public List<MenuItemImage> MenuItemImages { get; set; }

        public MenuItem()
        {
            MenuItemImages = new List<MenuItemImage>();
        }
    }

    public class MenuItemImage
    {
        public string Type { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string URL { get; set; }
        public string Base64 { get; set; }
        public string Base64Type { get; set; }
    }

    public class Calendars
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Offset and label are held as text.
        /// </summary>
        public string TimeZoneOffset { get; set; }
        public string TimeZoneLabel { get; set; }
        public List<CalendarEvent> Events { get; set; } = new List<CalendarEvent>();
    }

    public class CalendarEvent
    {
        public string CalendarID { get; set; }
        public string EventID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }
        /// <summary>
        /// When and LongDate are display strings, not parsed dates.
        /// </summary>
        public string When { get; set; }
        public string LongDate { get; set; }
    }

    // One entry of the log server's notification/list reply
    public class ANotification
    {
        public int DeviceSendLogId { get; set; }
        public string MessageText { get; set; }
        /// <summary>
        /// DateSent is a plain DateTime, so an unset value reads as DateTime.MinValue.
        /// DateAcknowledged is nullable and stays null when no date is set.
        /// </summary>
        public DateTime DateSent { get; set; }
        public DateTime? DateAcknowledged { get; set; }
    }
}
