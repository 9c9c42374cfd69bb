using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for one system option from the server, e.g. optionid "SPDIS" with value "true";
    /// every value is a string and is parsed by its reader.
    /// </summary>
    public class ProgramOption
    {
        [PrimaryKey]
        public string optionid { get; set; }
        public string value { get; set; }
    }
}
