/*
 * Pairs a text predicate with the error message shown when it returns false.
 */
using System;

namespace RalriVio.Controls
{  
    public class ValidationRule
    {
        public Func<string, bool> Rule { get; set; }
        public string ErrMsg { get; set; }
    }
}
