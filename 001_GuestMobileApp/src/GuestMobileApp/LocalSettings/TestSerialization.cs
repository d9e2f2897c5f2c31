/*
 * Plain class with one settable string, integer, double and boolean property.
 */
using System;

namespace GuestMobileApp.LocalSettings
{
    public class TestSerialization
    {
        public string a { get; set; }
        public Int32 b { get; set; }
        public Double c { get; set; }
        public Boolean d { get; set; }
    }
}
