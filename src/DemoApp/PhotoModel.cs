/*
 * Declares plain data holders with public settable properties and no behaviour: a photo record
 * with base64 content and a flag plus message for its outcome, a keyed list of numeric arrays,
 * five string fields for navigation, and an offline record with base64 content and tile matrix,
 * column and row numbers.
 */
namespace DemoApp
{
    public class PhotoModel
    {
        public string path { get; set; }
        public string base64 { get; set; }
        public string fileName { get; set; }
        public bool isok { get; set; }
        public string msg { get; set; }
    }

    public class CoodModel
    {
        /// <summary>
        /// Each entry is a double array; this type fixes neither its length nor the order of its
        /// values.
        /// </summary>
        public System.Collections.Generic.List<double[]> coods { get; set; }

        public string key { get; set; }
    }

    public class NavModel
    {
        public string tlng { get; set; }
        public string tlat { get; set; }
        public string flng { get; set; }
        public string flat { get; set; }
        public string navtype { get; set; }
    }

    public class OfflineModel
    {
        public string base64 { get; set; }

        public string layer { get; set; }
        public string serviceName { get; set; }
        public int tilematrix { get; set; }
        public int tilecol { get; set; }
        public int tilerow { get; set; }
        public string format { get; set; }
        public string request { get; set; }
        public int offset { get; set; }
    }
}
