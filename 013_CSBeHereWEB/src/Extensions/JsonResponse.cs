/*
 * Builds MVC JsonResult objects that wrap a message, optionally with a numeric status code and a
 * view object, and lets GET requests receive them. Each helper makes a fresh anonymous object as
 * the payload, so the JSON field names come from its member names (status, message, view).
 */
using System.Net;
using System.Web.Mvc;

namespace CSBeHereWEB.Extensions
{
    public static class JsonResponse
    {
        public static JsonResult StringResponse(string message)
        {
            return new JsonResult()
            {
                Data = message,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        public static JsonResult Response(string message, HttpStatusCode status)
        {
            // The enum is cast to its numeric code, so HttpStatusCode.NotFound is written as 404
            // in the JSON.
            var data = new { status = (int)status, message = message};

            return new JsonResult()
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        public static JsonResult Response(object view, string message, HttpStatusCode status)
        {
            var data = new { view = view, status = (int)status, message = message };

            return new JsonResult()
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        public static JsonResult Response(string message, int status)
        {
            var data = new { status = status, message = message };

            return new JsonResult()
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

    }
}
