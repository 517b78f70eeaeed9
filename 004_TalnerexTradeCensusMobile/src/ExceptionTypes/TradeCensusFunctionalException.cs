/*
 * Exception type that carries only a message, for functional errors in the trade census app.
 */
using System;

namespace Talnerex.TradeCensus.Mobile.ExceptionTypes
{
    public class TradeCensusFunctionalException : Exception
    {
        public TradeCensusFunctionalException(string message)
            : base(message)
        {
        }
    }
}
