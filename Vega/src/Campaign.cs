using System;
using Newtonsoft.Json;

namespace Vega.PolarisMailing
{
    /// <summary>
    /// An SMS campaign as the provider describes it.
    /// </summary>
    public class Campaign
    {
        /// <summary>Number of the campaign at the provider (the "id de travail").</summary>
        [JsonProperty("id")]
        public int Id;

        [JsonProperty("name")]
        public string Name = "";

        [JsonProperty("status")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CampaignStates Status;

        [JsonProperty("sendDate")]
        public DateTime SendDate;

        /// <summary>Recipients whose number the provider accepted.</summary>
        [JsonProperty("recipients")]
        public int Recipients;

        /// <summary>Recipients refused (invalid numbers).</summary>
        [JsonProperty("invalid")]
        public int Invalid;

        /// <summary>Credits taken for the campaign.</summary>
        [JsonProperty("points")]
        public int Points;
    }
}
