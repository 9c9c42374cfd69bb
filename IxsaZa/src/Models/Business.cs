/*
 * Holds a business's descriptive details as plain settable strings, with no validation and no
 * change notification.
 */
namespace IxsaZa.Models
{
    public class Business
    {

        public string business_name { get; set; }
        public string businesstype { get; set; }

        public string address { get; set; }

        public string ph { get; set; }
        public string email { get; set; }
        public string logo { get; set; }
    }
}
