/*
 * Register is static, so callers pass the builder to it directly instead of adding this module.
 */
namespace BrivaRix.Common.BootstrapperModules
{
    using Autofac;

    using Slots.Common.Authentication.SocialNetwork;

    using Lanmeza.Common;
    using Lanmeza.Common.Infrastructure;

    /// <summary>
    /// Registers Lanmeza and social-service components as single instances.
    /// </summary>
    public abstract class SocialNetworkModule : Module
    {
        public static void Register(ContainerBuilder builder)
        {
            // One request manager wraps the communicator resolved on first use and is then shared
            // for the container's lifetime.
            builder.Register<ILanmezaRequestManager>(c =>
                {
                    return new LanmezaRequestManager(c.Resolve<IAppToLanmezaCommunicator>());
                })
                .SingleInstance();
            builder.Register(c => c.Resolve<ISocialService>()).SingleInstance();
        }
    }
}
