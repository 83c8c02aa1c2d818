/*
 * JSON shape of a news item, with type, text and url fields that Newtonsoft fills after the
 * parameterless constructor runs.
 */
#region


using Newtonsoft.Json;

#endregion

namespace SolmeRex
{
    public class News
    {
        public News() { }

        [JsonProperty("type")]
        public string type;
        [JsonProperty("text")]
        public string text;
        [JsonProperty("url")]
        public string url;
    }
}
