/*
 * Holds the list of models returned by a model-listing request.
 */
using System.Collections.Generic;
using OllamaAPI;

namespace EmailLibrary
{
    public class ModelListResponse
    {
        public List<Model> Models { get; set; }
    }
}
