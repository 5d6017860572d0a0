using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using WmiWrappers.ROOT.VIRTUALIZATION.V2;

namespace HvWeb.Controllers
{
    /// <summary>
    /// List of HvWeb resources. Return includes state to render response.
    /// </summary>
    public class HvController : Controller
    {
        /// <summary>
        /// Main page resource.
        /// Title has driven by Layout page.
        /// </summary>
        /// <returns></returns>
        public IActionResult Index()
        {
            // The default route target for the root URL. The view is returned with no model.
            return View();
        }

        /// <summary>
        /// About page title
        /// </summary>
        /// <returns></returns>
        public IActionResult About()
        {
            return View();
        }

    }
}
