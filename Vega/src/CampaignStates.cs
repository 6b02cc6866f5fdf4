namespace Vega.PolarisMailing
{
    /// <summary>
    /// State of an SMS campaign at the provider.
    /// </summary>
    public enum CampaignStates
    {
        /// <summary>Created, waiting to be scheduled (SetPlanifierEnvoi).</summary>
        Draft,
        /// <summary>Scheduled for its send date.</summary>
        Scheduled,
        /// <summary>Sent (its send date has passed).</summary>
        Sent,
        /// <summary>Cancelled before being sent (credits given back).</summary>
        Cancelled,
    }
}
