/*
 * Renders error pages. Index shows the exception that the exception-handler middleware left in the
 * request features. _500 and _403 fill a heading and message into the shared Error view, for the
 * status-code re-execute routes.
 */
using System;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Diagnostics;

namespace HvWeb.Controllers
{
    public class ErrorController : Controller
    {
        public IActionResult Index()
        {
            var exHandler = HttpContext.Features.Get<IExceptionHandlerFeature>();
            // The feature is absent when /Error is requested directly rather than re-executed
            // after an exception, so the view then gets no ErrorMessage.
            if (exHandler?.Error != null)
            {
                Logs.Ga.TrackError(exHandler.Error.ToString());
                ViewData["ErrorMessage"] = string.Format("Error: {0}", exHandler.Error.Message);
            }
            return View("E500");
        }

        [Route("Error/500")]
        public IActionResult _500()
        {
            ViewData["ErrorHead"] = "500";
            ViewData["ErrorMessage"] = "An internal error occurred on this server";
            return View("Error");
        }

        [Route("Error/403")]
        public IActionResult _403()
        {
            ViewData["ErrorHead"] = "403 Access is denied";
            ViewData["ErrorMessage"] = "User " + HttpContext.User.Identity.Name + " is unauthorized or has limited rights on this server";
            return View("Error");
        }
    }
}
