/*
 * Wires the HTTP stack into an Autofac builder. A client-handler factory, a settings provider
 * built from the resolved client HTTP settings, and a decompressing delegating-handler factory all
 * feed one HttpClientFactory, which also takes the proxy configurator. HttpClient and HttpService
 * are then registered on top of that factory.
 */
namespace BrivaRix.Common.BootstrapperModules
{
    using System;
    using System.Diagnostics;
    using System.Net.Http;

    using Autofac;
    using Autofac.Core;

    using ApiCommunication.Http;

    using Core.Http;
    using Core.Http.Dev;
    using Core.Network;

    using Slots.Common;

    public static class HttpModule
    {
        public static void Load(ContainerBuilder container)
        {
            container.Register<IHttpMessageHandlerFactory>(c => new HttpClientHandlerFactory());
            container.Register<IHttpSettingsProvider>(c => new HttpSettingsProvider(c.Resolve<IClientHttpSettings>()));
            container.Register<IDelegatingHandlerFactory>(c => new DecompressingDelegatingHandlerFactory(c.Resolve<IHttpSettingsProvider>()));
            container.Register(c => new HttpClientFactory(c.Resolve<IProxyConfigurator>(), c.Resolve<IHttpMessageHandlerFactory>(), c.Resolve<IHttpSettingsProvider>(), new[] { c.Resolve<IDelegatingHandlerFactory>() }));

            container.Register<HttpClient>(c => c.Resolve<HttpClientFactory>().Create());
            // Autofac uses the last registration as the default, so this one serves plain
            // HttpClient requests. Each resolve builds a new client, wrapped in a
            // TracingHttpClientHandler while a debugger is attached.
            container.Register<HttpClient>(
                    c =>
                    {
                        var factory = c.Resolve<HttpClientFactory>();
                        if (Debugger.IsAttached)
                        {
                            return factory.Create(new TracingHttpClientHandler());
                        }
                        return factory.Create();
                    })
                .InstancePerDependency();

            // Concurrency is off and the limit is one request at a time.
            container.Register(c => new HttpThrottler(concurrentEnabled: false, maxConcurrentRequestsCount: 1));

            container.RegisterType<HttpService>()
                .WithParameter(ResolvedParameter.ForNamed<Func<HttpClient>>("WithDebugTraceHandler")).InstancePerDependency();
        }
    }
}
