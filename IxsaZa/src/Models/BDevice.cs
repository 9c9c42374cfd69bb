/*
 * Holds a device's name and address as two plain strings.
 */
namespace IxsaZa.Models
{
    public class BDevice
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
