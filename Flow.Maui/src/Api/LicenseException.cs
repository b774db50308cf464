/*
 * Exception for a failed request that carries, along with the request details passed to its base,
 * an error code string and a license-owner registration error meta model.
 */
using System.Net.Http;
using Flow.Maui.Models;

namespace Flow.Maui.Api
{
    public class LicenseException : RequestException
    {
        public readonly RegisterLicenseOwnerErrorMetaModel ErrorMeta;
        public readonly string ErrorCode;

        public LicenseException(string resourceUrl, string responseString, HttpResponseMessage response, 
            string errorCode, RegisterLicenseOwnerErrorMetaModel errorMeta) : base(resourceUrl, responseString, response)
        {
            ErrorCode = errorCode;
            ErrorMeta = errorMeta;
        }
    }
}
