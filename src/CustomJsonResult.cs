/*
 * Writes the controller result's Data into the HTTP response as JSON made by NinjaSerializer. It
 * first refuses GET requests when the result denies them, then sets the content type and encoding.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace IxdeFen
{
    public class CustomJsonResult : JsonResult
    {
        public override void ExecuteResult(ControllerContext context)
        {
            if (JsonRequestBehavior == JsonRequestBehavior.DenyGet && string.Equals(context.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("GET request not allowed");
            }
            HttpResponseBase response = context.HttpContext.Response;
            response.ContentType = !String.IsNullOrEmpty(ContentType) ? ContentType : "application/json";
            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }

            // A null Data leaves the body empty, but the content type and encoding set above still
            // apply to the response.
            if (Data == null)
                return;

            string json = NinjaSerializer.Serialize(Data);
            response.Write(json);

        }
    }
}
