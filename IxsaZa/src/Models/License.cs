using System;

namespace IxsaZa.Models
{
    /// <summary>
    /// A license as the license server describes it; a null licenseDays means no day count.
    /// </summary>
    public class License
    {
        public string licenseKey { get; set; }
        public int? licenseDays { get; set; }
        public DateTime? activatedDate { get; set; }
    }
}
