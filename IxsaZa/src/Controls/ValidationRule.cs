/*
 * Pairs a text predicate, true when the text is acceptable, with a message.
 */
using System;

namespace IxsaZa.Controls
{
    public class ValidationRule
    {
        public Func<string, bool> Rule { get; set; }
        public string ErrMsg { get; set; }
    }
}
