/*
 * Holds the connection and table file settings; its property names serve as binding paths in the
 * main window.
 */
namespace DataSchema
{
    public class AppConfig
    { 
        public string server { get; set; }
        public string database { get; set; }
        public string uid { get; set; }
        public string password { get; set; }
        public string path { get; set; }
    }
}
