// Stand-in for Kendo UI for ASP.NET MVC, a commercial UI suite that no registry here serves.
// Only AddKendo, which Startup calls; the views use plain HTML and script and need nothing from it.
namespace Microsoft.Extensions.DependencyInjection
{
    public static class KendoServiceCollectionExtensions
    {
        public static IServiceCollection AddKendo(this IServiceCollection services)
        {
            return services;
        }
    }
}
