namespace IxsaZa.Models
{
    /// <summary>
    /// The result of checking an input; errMsg is shown when isValid is false.
    /// </summary>
    public class Validity
    {
        public bool isValid { get; set; }
        public string errMsg { get; set; }
    }
}
