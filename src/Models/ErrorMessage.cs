/*
 * Error record holding the message, stack trace, where and when it occurred, and the brugerid and
 * firmaid numbers.
 */
using System;

namespace Songs.Models
{
    public class ErrorMessage
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Entity { get; set; }
        public string Function { get; set; }
        public DateTime Date { get; set; }
        public int brugerid { get; set; }
        public int firmaid { get; set; }
    }
}
