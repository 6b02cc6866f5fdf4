namespace ProtConcert
{
    /// <summary>Outcome of a payment asked of the terminal.</summary>
    public enum StatTpe
    {
        /// <summary>Accepted for the amount asked.</summary>
        OK,
        /// <summary>Accepted, but the terminal answered another amount or currency than asked.</summary>
        OtherCode,
        /// <summary>Refused by the terminal (card refused, cancelled on the terminal).</summary>
        Refuse,
        /// <summary>No valid answer from the terminal (not reached, timeout, answer damaged).</summary>
        ErreurCommunication,
    }
}
