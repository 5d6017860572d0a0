/*
 * Exposes Hyper-V virtual machine operations as a JSON web API under routes of the form
 * api/Vm/{ActionName}. Each action reads its input from the request body and hands it to an HvMgr
 * field. GetVms turns any failure into a 500 response with a readable message. The start,
 * shutdown, reset, turn-off, pause and save commands record a usage event before forwarding the
 * machine name.
 */
using HvWeb.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace HvWeb.Controllers
{

    [Route("api/[controller]/[action]")]
    [ResponseCache(Duration = 1)]
    public class VmController : Controller
    {

        /// <summary>
        /// ASP.NET Core creates a controller per request by default, so each request gets its own
        /// HvMgr.
        /// </summary>
        HvMgr hvmgr = new HvMgr();
        [HttpGet]
        [ActionName("GetVms")]
        public IActionResult Get()
        {
            IEnumerable<VmModel> vms = null;
            try
            {
                vms = hvmgr.GetVms();
            }
            catch (Exception e)
            {
                string msg = "";
                // Only this one HResult is reported as Hyper-V missing on this host; any other
                // exception gets a generic message that includes its text.
                if (e.HResult == -2146233087)
                {
                    msg = $"Hyper-V was not found on {System.Net.Dns.GetHostName()}. Hv Manager should be installed on a computer (server) with enabled Hyper-v service.";
                }
                else
                {
                    msg = $"Unable to load virtual machines list. Error: {e.Message}";
                }
                // The message becomes the body of a 500 response instead of letting the exception
                // propagate.
                return new ObjectResult(msg)
                {
                    StatusCode = 500,
                };
            }
            return new ObjectResult(vms);
        }


        [HttpPost]
        [ActionName("UpdateVms")]
        public VmModel[] UpdateVms([FromBody] dynamic cmd)
        {
            // The body must carry VmNames as a JSON array, which is converted to a string array
            // before being passed to the manager.
            var vmnames = ((JArray)cmd.VmNames).ToObject<string[]>();
            return hvmgr.UpdateVms(vmnames);
        }

        [HttpPost]
        [ActionName("GetVmDetails")]
        public VmDetailsModel GetVmDetails([FromBody] dynamic cmd)
        {
            // VmName is bound through dynamic and converted to string at run time.
            string vmName = cmd.VmName;
            return hvmgr.GetVmDetails(vmName);
        }

        [HttpPost]
        [ActionName("Start")]
        public void StartCommand([FromBody] dynamic cmd)
        {
            // The event is sent before the command runs, so it is recorded even if the command
            // then fails.
            Logs.Ga.TrackEvent("use", "cmdStart");
            string vmName = cmd.VmName;
            hvmgr.StartVm(vmName);
        }

        [HttpPost]
        [ActionName("Shutdown")]
        public void ShutdownCommand([FromBody] dynamic cmd)
        {
            Logs.Ga.TrackEvent("use", "cmdShutdown");
            string vmName = cmd.VmName;
            hvmgr.ShutdownVm(vmName);
        }

        [HttpPost]
        [ActionName("Reset")]
        public void RebootCommand([FromBody] dynamic cmd)
        {
            Logs.Ga.TrackEvent("use", "cmdReset");
            string vmName = cmd.VmName;
            hvmgr.ResetVm(vmName);
        }

        [HttpPost]
        [ActionName("TurnOff")]
        public void TurnOffCommand([FromBody] dynamic cmd)
        {
            Logs.Ga.TrackEvent("use", "cmdTurnOff");
            string vmName = cmd.VmName;
            hvmgr.TurnOffVm(vmName);
        }

        [HttpPost]
        [ActionName("Pause")]
        public void PauseCommand([FromBody] dynamic cmd)
        {
            Logs.Ga.TrackEvent("use", "cmdPause");
            string vmName = cmd.VmName;
            hvmgr.PauseVm(vmName);
        }

        [HttpPost]
        [ActionName("Save")]
        public void SaveCommand([FromBody] dynamic cmd)
        {
            Logs.Ga.TrackEvent("use", "cmdSave");
            string vmName = cmd.VmName;
            // As with the other commands, the caller receives no result of the operation itself.
            hvmgr.SaveVm(vmName);
        }

    }
}
