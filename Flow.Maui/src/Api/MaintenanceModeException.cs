/*
 * Request exception that adds no data of its own; all arguments pass to the base constructor.
 */
using System.Net.Http;

namespace Flow.Maui.Api;

public class MaintenanceModeException : RequestException
{

    public MaintenanceModeException(string resourceUrl, string responseString, HttpResponseMessage response): 
        base(resourceUrl, responseString, response)  
    {   
    }
}
