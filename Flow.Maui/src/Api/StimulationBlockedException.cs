/*
 * Request exception that also holds a stimulation init error meta model, which is passed in and
 * stored at construction.
 */
using System.Net.Http;
using Flow.Maui.Models;

namespace Flow.Maui.Api;

public class StimulationBlockedException : RequestException
{
    public InitStimulationErrorMetaModel ErrorMeta;

    public StimulationBlockedException(string resourceUrl, string responseString, HttpResponseMessage response,
        InitStimulationErrorMetaModel errorMeta) : base(resourceUrl, responseString, response)
    {
        
        ErrorMeta = errorMeta;
    }
}
