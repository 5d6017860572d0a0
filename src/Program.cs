/*
 * Hosts the web app and sets up its request pipeline. The Startup constructor reads
 * appsettings.json and environment variables, decides whether NTLM authorization is on and which
 * user name is required, and points HvMgr's shared WMI scope at the local virtualization
 * namespace. ConfigureServices adds MVC with or without a global authorize filter.
 */
using System;
using System.Management;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HvWeb
{
    public class Startup
    {
        private bool authorization = false;
        private string user = null;

        public Startup(IHostingEnvironment env)
        {
            Logs.Ga.TrackEvent("use", "startup");
            var builder = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .AddEnvironmentVariables();
            Configuration = builder.Build();
            var auth = Configuration.GetSection("HvWeb:Authentication");
            // Only the exact, case-sensitive value "NTLM" turns authorization on; a missing
            // section has a null Value and leaves it off.
            authorization = auth.Value == "NTLM";
            user = Configuration.GetSection("HvWeb:User").Value;
            // HvMgr reads this static scope in its WMI queries, so it is set here once, before any
            // request can reach a controller.
            HvMgr.scope = new ManagementScope { Path = new ManagementPath(@"\\.\root\virtualization\v2") };
        }

        public IConfigurationRoot Configuration { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Add framework services.
            if (authorization)
            {
                Microsoft.AspNetCore.Authorization.AuthorizationPolicy defaultPolicy;
                // A blank or whitespace HvWeb:User lets any authenticated user pass; otherwise
                // RequireUserName admits only that name.
                if (string.IsNullOrWhiteSpace(user))
                {
                    defaultPolicy = new Microsoft.AspNetCore.Authorization.AuthorizationPolicyBuilder()
                      .RequireAuthenticatedUser()
                      .Build();
                } else {
                    defaultPolicy = new Microsoft.AspNetCore.Authorization.AuthorizationPolicyBuilder()
                      .RequireAuthenticatedUser()
                      .RequireUserName(user)
                      .Build();
                }

                services.AddMvc(setup =>
                {
                    // Endpoint routing is turned off because UseMvc with MapRoute in Configure
                    // needs the non-endpoint router.
                    setup.EnableEndpointRouting = false;
                    // A global filter applies the policy to every MVC action, the error pages
                    // included; static files are served earlier in the pipeline and are not
                    // covered.
                    setup.Filters.Add(new Microsoft.AspNetCore.Mvc.Authorization.AuthorizeFilter(defaultPolicy));
                }).AddNewtonsoftJson();
            }
            else
            {
                services.AddMvc(setup => setup.EnableEndpointRouting = false).AddNewtonsoftJson();
            }
            services.AddKendo();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // An unhandled exception re-executes the request at /Error, which the default
                // route sends to ErrorController.Index.
                app.UseExceptionHandler("/Error");
            }

            if (authorization)
            {
                // The scheme is set only when the server exposes this listener feature; otherwise
                // NTLM setup is skipped, while the authorize filter still demands an authenticated
                // user.
                var listener = app.ServerFeatures.Get<Microsoft.Net.Http.Server.WebListener>();
                if (listener != null)
                {
                    listener.AuthenticationManager.AuthenticationSchemes = Microsoft.Net.Http.Server.AuthenticationSchemes.NTLM;
                }
            }

            app.UseStaticFiles();
            // Error responses without a body are re-executed at /error/{code}, so 403 and 500
            // reach the attribute routes on ErrorController.
            app.UseStatusCodePagesWithReExecute("/error/{0}");
            app.UseMvc(routes =>
            {
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Hv}/{action=Index}/{id?}");
            });


        }

        public static void Main(string[] args)
        {
            WebHost.CreateDefaultBuilder(args).UseStartup<Startup>().Build().Run();
        }
    }
}
