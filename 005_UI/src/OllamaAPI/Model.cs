/*
 * Newtonsoft.Json fills these types from the Ollama server's JSON replies and from the model
 * catalogue file. Properties without a JsonProperty attribute are matched to JSON keys by name,
 * ignoring case. A key missing from the JSON leaves its property null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace OllamaAPI
{
    /// <summary>
    /// A model: installed (from /api/tags, with Details) or in the catalogue (with Description, Tags, LastUpdated).
    /// </summary>
    public class Model
    {
        public string Name { get; set; }
        public ModelDetails Details { get; set; }
        public string Description { get; set; }
        public List<string> Tags { get; set; }
        /// <summary>
        /// The catalogue uses the snake_case key; the DateTime is nullable so an entry without a
        /// date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("last_updated")]
        public DateTime? LastUpdated { get; set; }
    }

    public class ModelDetails
    {
        public string Family { get; set; }
        /// <summary>
        /// The server's key is parameter_size; the property is named Parameter.
        /// </summary>
        [JsonProperty("parameter_size")]
        public string Parameter { get; set; }
        public string Description { get; set; }
    }

    public class ModelListResponse
    {
        public List<Model> Models { get; set; }
    }

    public class GenerateResponse
    {
        /// <summary>
        /// The generated answer arrives under "response".
        /// </summary>
        [JsonProperty("response")]
        public string Text { get; set; }
        /// <summary>
        /// This is the list that GenerateAIResponseAsync takes back as context to continue from
        /// this answer.
        /// </summary>
        public List<int> Context { get; set; }
    }
}
