/*
 * Registers the business services, the e-mail senders, the helpers and the external API clients in
 * the container. Everything is scoped except the log and file helpers, which are singletons. The
 * file helper is built by a factory that hands it the log helper.
 */
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Domain.Interfaces.Services;
using BrasaLia.Domain.Interfaces.Services.External;
using BrasaLia.Domain.Services;
using BrasaLia.Domain.Services.External;
using BrasaLia.Infrastructure.Email;
using BrasaLia.Infrastructure.External.GoFind;
using BrasaLia.Infrastructure.External.DravavanControle;
using BrasaLia.Infrastructure.External._4Sales;
using BrasaLia.Infrastructure.Helpers;
using BrasaLia.Infrastructure.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrasaLia.CrossCutting
{
    public static class ConfigureService
    {
        public static void Config(IServiceCollection services)
        {
            services.AddScoped<ICadproService, CadproService>();
            services.AddScoped<IReguaCobrancaService, ReguaCobrancaService>();
            services.AddScoped<I4SalesService, _4SalesService>();
            services.AddScoped<IGoFindService, GoFindService>();
            services.AddScoped<IVendService, VendService>();

            services.AddScoped<IEmailService, EmailService>();
            services.AddScoped<ISendEmail, SendEmail>();
            // These two registrations repeat the ones in ConfigureRepository with the same types;
            // when both run, resolving a single service returns the last registration added, and
            // resolving IEnumerable returns both.
            services.AddSingleton<ILogHelper, LogHelper>();


            services.AddSingleton<IFileHelper>(sp =>
            new FileHelper(sp.GetRequiredService<ILogHelper>())
            );

            services.AddScoped<I4Sales, _4Sales>();
            services.AddScoped<IGoFind, GoFind>();
            services.AddScoped<IDravavanControle, DravavanControle>();
        }
    }
}
