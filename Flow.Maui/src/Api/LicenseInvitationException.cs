/*
 * Request exception that adds an error code and a license invitation error meta model, both stored
 * in readonly fields fixed at construction.
 */
using System.Net.Http;
using Flow.Maui.Models;

namespace Flow.Maui.Api;

public class LicenseInvitationException : RequestException
{
    public readonly string ErrorCode;
    
    public readonly LicenseInvitationErrorMetaModel ErrorMeta;

    public LicenseInvitationException(string resourceUrl, string responseString, HttpResponseMessage response, 
        string errorCode, LicenseInvitationErrorMetaModel errorMeta) : base(resourceUrl, responseString, response)
    {
        ErrorCode = errorCode;
        ErrorMeta = errorMeta;
    }
}
